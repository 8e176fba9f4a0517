/*
 * Builds on ViewModelScenarioBase with the network steps of a client machine: startup screens,
 * waiting for a management machine to assign a server, and UDP listeners for upload and delete
 * requests. Listen hands its result back through a TaskCompletionSource. That task completes with
 * false when the user presses the shortcut and with true after an assign request has been saved
 * and acknowledged. WithListenAsync and ShowLoginWithListen keep an UploadOrDeleteRequestListener
 * open while other UI work runs. A local isBusy flag makes them drop requests that arrive while
 * one is still being handled. Settings are shared through the static ClientSettings.Default and
 * ServerSettings.Default.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using DalnoDex.Core.Models;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Services.Administration;
using DalnoDex.Core.Services.Authentication;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Services.Examination;
using DalnoDex.Core.Services.Users;
using DalnoDex.Common.Utils;
using DalnoDex.Common.ViewModels;

namespace DalnoDex.Common.Scenarios;

using Core.Domains.RequestListener;

public class ServerClientableScenarioBase : ViewModelScenarioBase
{
    protected ServerClientableScenarioBase(ViewModelScenarioBase scenario) : base(scenario)
    {
    }

    protected ServerClientableScenarioBase(IEnvironmentService environmentService, MainWindowViewModel mainWindowViewModel) : base(environmentService, mainWindowViewModel)
    {
    }
    /// <summary>
    /// Shows a startup message saying whether client settings exist, then returns a 1-second delay
    /// so the caller can keep it on screen.
    /// </summary>
    protected override Task ShowStartup()
    {
        var vm = new MessageViewModel();
        vm.Title.Value = T("Scenario_StartupMessage1");
        vm.Message.Value = ClientSettings.Default.IsEmpty() ? "Config not found" : "Config found";
        CurrentContent = vm;
        Logger.Info("Startup");
        return Task.Delay(1000);
       
    }

    protected async Task IntoMasterMode()
    {
       
        var vm = new MessageViewModel();
        vm.Message.Value = "Into Master Mode";
        CurrentContent = vm;
        Logger.Info("Into Master Mode");
        await Task.Delay(1000);

        // When no master base URL is configured, the process exits with code 1 after an error box.
        if (string.IsNullOrEmpty(ClientSettings.Default.MasterBaseUrl))
        {
            MessageBoxUtil.Show("Master Base URL is null", "Error", MessageBoxButton.OK,
                MessageBoxUtilStatus.Failure);
            Environment.Exit(1);
        }
    }

    /// <summary>
    /// Returns a task that stays pending until the shortcut is pressed, which gives false, or an
    /// assign request succeeds, which gives true. maxJitter is the upper bound, in seconds, of a
    /// random delay before the reply is sent.
    /// </summary>
    protected Task<bool> Listen(int maxJitter = 20)
    {
        var tcs = new TaskCompletionSource<bool>();

        var vm = new ListenMessageViewModel();
        CurrentContent = vm;
        vm.Title.Value = "Getting Started 1: Config Setup";
        var setupListener = new SetupRequestListener(ServerSettings.Default.UdpPort);
        vm.ShortCutEvent += () =>
        {
            // TrySetResult only succeeds the first time, so the listener is closed only when this
            // shortcut is the event that finishes the task.
            if (tcs.TrySetResult(false)) setupListener.Close();
        };
        // Builds a temporary ClientSettings from the cache server in the discovery request and
        // registers this machine with that server. The saved settings stay unchanged, and errors
        // are logged instead of rethrown.
        setupListener.DiscoveryEvent +=  async setupRequest =>
        {
            try
            {
                var generator = new ClientSettings()
                {
                    Ip = setupRequest.CacheServer!.IpAddress,
                    Port = setupRequest.CacheServer.Port.ToString(),
                    Path = setupRequest.CacheServer.Path,
                };
                var response = await new SetupService(generator.BaseUrl()).DiscoverMacAddressAndIpAddressAsync();
                var macAddress = response.Item1;
                var ipAddress = response.Item2;
                var isSuccess = new RegistrationService(generator.BaseUrl(), macAddress, ipAddress).Registration();
                if (isSuccess) Logger.Info("RegistrationClient=Success");
            }
            catch (Exception e)
            {
                Logger.Error("DiscoveryEvent Error");
                Logger.Exception(e);
            }
        };
        setupListener.AssignEvent +=  async setupRequest =>
        {
            try
            {
                // An assign request overwrites the saved server address and master URL and saves
                // them before replying.
                ClientSettings.Default.Ip = setupRequest.CacheServer.IpAddress;
                ClientSettings.Default.Port = setupRequest.CacheServer.Port.ToString();
                ClientSettings.Default.Path = setupRequest.CacheServer.Path;
                ClientSettings.Default.MasterBaseUrl = setupRequest.MasterServer.BaseUrl;
                ClientSettings.Save();

                // With the default of 20, jitter is a random number of milliseconds from 0 to
                // 19999. sleepTime is that value in whole seconds, for example 12345 gives 12.
                // Below 1000 it is 0, and no wait time is appended to the message.
                var jitter = new Random().Next(maxJitter * 1000);
                var sleepTime = jitter / 1000;
                vm.Message.Value = "管理マシンから割り当て要求を受信しました。";
                if (sleepTime > 0) vm.Message.Value += $"{sleepTime}秒後に割り当て応答を送信します。";

                await Task.Delay(jitter);
                await Assign(ClientSettings.Default.BaseUrl());

                setupListener.Close();
                // If any step above throws, this line is never reached and the task stays pending
                // while the listener keeps listening.
                tcs.SetResult(true);
            }
            catch (Exception e)
            {
                Logger.Error("AssignEvent Error");
                Logger.Exception(e);
            }
        };
        setupListener.Listen();
        vm.Message.Value = "管理マシンからの応答を待っています";
        return tcs.Task;
    }

    protected async Task Assign(string baseUrl)
    {
        var setupService = new SetupService(baseUrl);
        await setupService.AssignAndGetMacAddressAsync();
    }

    /// <summary>
    /// The listener is open only while the action runs. isBusy makes an upload or delete request
    /// that arrives during another one return at once. The screen shown before a request is
    /// restored after it.
    /// </summary>
    protected async Task WithListenAsync(string macAddress, string baseUrl, string commonKey, Func<Task> action)
    {
        var listener = new UploadOrDeleteRequestListener(ServerSettings.Default.UdpPort);
        var isBusy = false;
        listener.UploadEvent += async response =>
        {
            // isBusy is set and checked only in these handlers. An upload failure, whether it
            // returns false or throws, shows the same failure box.
            if (isBusy) return;
            isBusy = true;
            var view = CurrentContent;
            try
            {
                var result = await Upload(baseUrl, macAddress, macAddress, commonKey);
                if (result)
                {
                    result = await UploadAfterAsync(baseUrl, macAddress);
                }
                if (result)
                {
                    MessageBoxUtil.Show("Upload Success", "Success", MessageBoxButton.OK,
                        MessageBoxUtilStatus.Success);
                }
                else
                {
                    MessageBoxUtil.Show("Upload Failure", "Failure", MessageBoxButton.OK,
                        MessageBoxUtilStatus.Failure);
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e);
                MessageBoxUtil.Show("Upload Failure", "Failure", MessageBoxButton.OK,
                    MessageBoxUtilStatus.Failure);
            }
            CurrentContent = view;
            isBusy = false;
        };
        listener.DeleteEvent += async response =>
        {
            if (isBusy) return;
            isBusy = true;
            var view = CurrentContent;
            await Delete();
            CurrentContent = view;
            isBusy = false;
        };
        listener.Listen();
        await action();
        listener.Close();
    }

    /// <summary>
    /// Works like WithListenAsync but wraps the login screen. The listener is closed only when
    /// ShowLogin returns a user. A null result leaves it open.
    /// </summary>
    protected async Task<User> ShowLoginWithListen(IAuthenticationService authenticationService, string macAddress, string baseUrl, string commonKey)
    {
        var listener = new UploadOrDeleteRequestListener(ServerSettings.Default.UdpPort);
        var isBusy = false;
        listener.UploadEvent += async response =>
        {
            if (isBusy) return;
            isBusy = true;
            var view = CurrentContent;
            try
            {
                var result = await Upload(baseUrl, macAddress, macAddress, commonKey);
                if (result)
                {
                    result = await UploadAfterAsync(baseUrl, macAddress); 
                }

                if (result)
                {
                    MessageBoxUtil.Show("Upload Success", "Success", MessageBoxButton.OK,
                        MessageBoxUtilStatus.Success);
                }
                else
                {
                    MessageBoxUtil.Show("Upload Failure", "Failure", MessageBoxButton.OK,
                        MessageBoxUtilStatus.Failure);
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e);
                MessageBoxUtil.Show("Upload Failure", "Failure", MessageBoxButton.OK,
                    MessageBoxUtilStatus.Failure);
            }
            CurrentContent = view;
            isBusy = false;
        };
        listener.DeleteEvent += async response =>
        {
            if (isBusy) return;
            isBusy = true;
            var view = CurrentContent;
            await Delete();
            CurrentContent = view;
            isBusy = false;
        };
        listener.Listen();

        var result = await ShowLogin(authenticationService);
        if (result != null) listener.Close();
        return result;
    }
    /// <summary>
    /// After an upload, asks the server whether all users' data was uploaded for this MAC. A false
    /// answer counts as an upload failure.
    /// </summary>
    private async Task<bool> UploadAfterAsync(string baseUrl, string postParamMacAddress)
    {
        var clientService = new ClientService(baseUrl, postParamMacAddress);
        if (!await clientService.CheckAllUsersUploadAsync(EnvironmentService, null)) return false;
        return true;
    }

    /// <summary>
    /// Runs the base start handling first. In client-server mode it then notifies the master of the
    /// start, and in master mode it leaves the loop at once. On failure, isMasterRetry false
    /// returns without logging success. Otherwise a communication error is shown and the
    /// notification is tried again until it succeeds.
    /// </summary>
    protected void OnStartExamination(IReservationNotificationService reservationNotificationService,
        UserAggregateService userAggregateService, bool isMasterRetry)
    {
        OnStartExamination(reservationNotificationService, userAggregateService);

        while (true)
        {
            try
            {
                if (!ClientSettings.Default.MasterMode)
                {
                    reservationNotificationService.MasterNotifyStart(userAggregateService.GetUserResponsePath());
                    Logger.Info("NotifyStart=Success, To=Secondary (ClientServer Mode)");
                }
                break;
            }
            catch (Exception e)
            {
                if (!isMasterRetry)
                {
                    Logger.Info("isMasterRetry is false, return");
                    return;
                }
                CommunicationError(e, null, MessageBoxButton.OKCancel);
                Logger.Info("Retry");
            }
        }
   
        Logger.Success("OnStartExamination");
    }

    protected void InitSetting()
    {
        InternalClipboardUtil.Clear();
    }
}
