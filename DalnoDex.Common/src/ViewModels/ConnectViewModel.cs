/*
 * Holds editable connection settings copied from a ClientSettings and raises ConnectEvent from two
 * commands. IsCacheMode is derived as the negation of IsMasterMode, so it follows every change.
 * SaveCommand can execute only while MasterBaseUrl is non-empty, and its handler checks this again
 * before raising the event.
 */
using System;
using System.Reactive.Linq;

using DalnoDex.Core.Models;

using Livet;
using Reactive.Bindings;

namespace DalnoDex.Common.ViewModels
{
    public class ConnectViewModel : ViewModel
    {
        public ReactiveProperty<String> Ip { get; }

        public ReactiveProperty<String> Port { get; }

        public ReactiveProperty<String> MasterBaseUrl { get; }

        public ReactiveCommand ConnectCommand { get; }

        public ReactiveCommand SaveCommand { get; }

        public ReactiveProperty<Boolean> IsMasterMode { get; }

        public ReactiveProperty<Boolean> IsCacheMode { get; }

        public delegate void CompletedMethodDelegate();
        public event CompletedMethodDelegate? ConnectEvent;

        public ConnectViewModel(ClientSettings settings)
        {
            this.Ip = new ReactiveProperty<string>(settings.Ip);
            this.Port = new ReactiveProperty<string>(settings.Port);
            this.IsMasterMode = new ReactiveProperty<Boolean>(settings.MasterMode);
            // Example: if settings.MasterMode is false, IsCacheMode starts true, and setting
            // IsMasterMode to true flips it to false.
            this.IsCacheMode = this.IsMasterMode.Select(x => !x).ToReactiveProperty();
            this.MasterBaseUrl = new ReactiveProperty<string>(settings.MasterBaseUrl);

            this.ConnectCommand = new ReactiveCommand();
            this.ConnectCommand.Subscribe(x =>
            {
                this.ConnectEvent?.Invoke();
            });

            this.SaveCommand = this.MasterBaseUrl.Select(x => !String.IsNullOrEmpty(x)).ToReactiveCommand();
            this.SaveCommand.Subscribe(x =>
            {
                // Checked again at execution time, so a direct Execute call with an empty URL
                // raises nothing.
                if (!String.IsNullOrEmpty(this.MasterBaseUrl.Value))
                {
                    this.ConnectEvent?.Invoke();
                }
            });
        }

        public void Initialize()
        {

        }
    }
}
