/*
 * Runs a login form with two required text fields, a busy flag and a transient error message.
 * LoginCommand is enabled only when both fields pass validation and the form is enabled. Executing
 * it sets IsBusy, opens a busy window through the Livet messenger, and raises LoginEvent with the
 * entered id and password. ShowCommunicationError is the only member here that sets IsBusy back to
 * false. It shows a message for five seconds, during which the form stays disabled.
 */
using DalnoDex.Common.Views;
using Livet.Messaging;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.ComponentModel.DataAnnotations;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace DalnoDex.Common.ViewModels
{

    public class LoginViewModel : ViewModelBase
    {
        public delegate void LoginMethodDelegate(string loginId, string password);
        public event LoginMethodDelegate LoginEvent;

        public LoginViewModel()
        {
            // The [Required] attribute makes the initial empty string a validation error, so the
            // command starts disabled until both fields have text.
            LoginId = new ReactiveProperty<string>("").SetValidateAttribute(() => LoginId);
            ClearTextPassword = new ReactiveProperty<string>("").SetValidateAttribute(() => ClearTextPassword);

            IsBusy = new ReactiveProperty<bool>();
            Message = new ReactiveProperty<string>();
            // The info area is shown exactly while Message is non-null; ShowCommunicationError
            // sets it and later clears it to null.
            IsInfoVisible = Message.Select(x => x != null).ToReadOnlyReactiveProperty();
            // The form is enabled only while not busy and no message is shown, so a failed login
            // locks input for the message's five seconds.
            IsEnabled = new[] {
                IsBusy.Select(x => !x),
                Message.Select(x => x == null)
             }.CombineLatestValuesAreAllTrue().ToReadOnlyReactiveProperty(true);
            IsAboutVisible = new ReactiveProperty<bool>();

            // All three inputs must be false: no error on either field, and not disabled. The
            // initial false keeps the command off until the first combined value arrives.
            LoginCommand = new[] {
                LoginId.ObserveHasErrors,
                ClearTextPassword.ObserveHasErrors,
                IsEnabled.Select(x => !x)
             }.CombineLatestValuesAreAllFalse().ToReactiveCommand(false);

            LoginCommand.Subscribe(x =>
            {
                IsBusy.Value = true;
                ShowBusyDialog();
                LoginEvent?.Invoke(LoginId.Value, ClearTextPassword.Value);
            });

            CloseCommand = new ReactiveCommand();
            CloseCommand.Subscribe(_ => CloseEvent?.Invoke());
        }

        [Required()]
        public ReactiveProperty<string> LoginId { get; private set; }
        [Required()]
        public ReactiveProperty<string> ClearTextPassword { get; private set; }
        public ReactiveCommand LoginCommand { get; protected set; }
        public ReactiveCommand CloseCommand { get; private set; }
        public ReactiveProperty<bool> IsBusy { get; private set; }
        public ReadOnlyReactiveProperty<bool> IsEnabled { get; private set; }
        public ReactiveProperty<string> Message { get; private set; }
        public ReadOnlyReactiveProperty<bool> IsInfoVisible { get; private set; }
        public ReactiveProperty<bool> IsAboutVisible { get; private set; }

        public void Initialize()
        {

        }

        /// <summary>
        /// Sets Message to the given text or to a default when it is null. After 5000 ms it sets
        /// Message back to null, which re-enables the form.
        /// </summary>
        public async Task ShowCommunicationError(string message = null)
        {
            IsBusy.Value = false;
            Message.Value = message ?? "Communication Error";
            await Task.Delay(5000);
            Message.Value = null;
        }

        private void ShowBusyDialog()
        {
            var m = new BusyViewModel();
            var message = new TransitionMessage(typeof(BusyWindow), m, TransitionMode.Normal);
            Messenger.Raise(message);
        }

        public void ShowAbout()
        {
            IsAboutVisible.Value = true;
        }

        public void HideAbout()
        {
            IsAboutVisible.Value = false;
        }

        public delegate void LoginCloseDelegate();
        public event LoginCloseDelegate CloseEvent;
    }
}
