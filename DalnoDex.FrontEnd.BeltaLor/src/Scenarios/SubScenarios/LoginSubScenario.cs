/*
 * Shows the login view and waits until the user either logs in successfully or closes it. Each
 * login attempt is handled inside the view's event, which completes the shared result only on
 * success. Failures show a message, pause, then clear the busy state so the user can try again.
 * Closing cancels the result, so the awaiting caller receives a cancellation exception.
 */
using System;
using System.Threading.Tasks;
using DalnoDex.Common.ViewModels;
using DalnoDex.Core.Clients;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Login;
using DalnoDex.Core.Services.Login;
using DalnoDex.Core.Utils;
using DalnoDex.Common.Scenarios;

namespace DalnoDex.FrontEnd.BeltaLor.Scenarios.SubScenarios
{
    public class LoginSubScenario : ViewModelScenarioBase
    {
        public LoginSubScenario(ViewModelScenarioBase scenario) : base(scenario)
        {
        }
        /// <summary>
        /// ログイン画面の表示をリクエストします。
        /// </summary>
        /// <param name="authenticationService">認証サービス</param>
        /// <param name="machine">クライアント情報</param>
        /// <returns>ユーザ情報</returns>
        public async Task<LoginResponse> ShowLoginAsync(
             LoginService authenticationService,
            Machine machine)
        {
            // ビューモデルを作成し、カレントビューモデルを更新する。
            var loginViewModel = new LoginViewModel();

            var result = new TaskCompletionSource<LoginResponse>();

            loginViewModel.LoginEvent += async (loginId, password) =>
            {
                try
                {
                    // CheckErrorMessage and EnsureSuccessStatusCode run before the result is set.
                    // A response either of them rejects goes to the catch blocks, and the form
                    // stays open.
                    LoginResponse response = await authenticationService.LoginAsync(loginId, password, machine.MachineKey);
                    response.CheckErrorMessage();
                    response.EnsureSuccessStatusCode();
                    result.TrySetResult(response);
                    return;
                }
                catch (CbtCustomMessageException ex)
                {
                    loginViewModel.Message.Value = ex.ErrorMessageJa;
                    // A custom server message stays up for this delay and then the shared delay
                    // below, about six seconds in total.
                    await Task.Delay(3000);
                }
                catch (CbtException)
                {
                    loginViewModel.Message.Value = Resources.LoginView_FailureDialog_Message;
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                    await loginViewModel.ShowCommunicationError(Resources.Common_CommunicationError);
                }

                // Every failure path pauses here before clearing the busy flag and the message, so
                // the error remains visible for three seconds.
                await Task.Delay(3000);
                loginViewModel.IsBusy.Value = false;
                loginViewModel.Message.Value = null;
            };

            loginViewModel.CloseEvent += () =>
            {
                Logger.Info("Login Close");
                result.TrySetCanceled();
            };

            CurrentContent = loginViewModel;
            await result.Task;

            // The task has already completed at this point, so reading Result does not block.
            return result.Task.Result;
        }
    }
}
