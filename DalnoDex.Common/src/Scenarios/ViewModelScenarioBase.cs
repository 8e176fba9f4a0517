/*
 * Drives the client's screens by swapping the main window's current content view model and turning
 * each screen's events into Tasks through TaskCompletionSource, so a derived scenario can await
 * the steps in order: startup, machine check, version check, data sync, login, menu, sound check,
 * finish, upload and result. Every screen method shares one MainWindowViewModel, and the Logger's
 * user fields are cleared at login and set again when the menu is fetched.
 * LoadUserAggregateService chooses between local, server and fresh examination data, and
 * LoadUserData then hands out or appends one record per part. OnStartExamination and
 * OnProgressExamination report progress to the server, and several paths end the process through
 * Environment.Exit.
 */
using DalnoDex.Common.Utils;
using DalnoDex.Common.ViewModels;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Models.UserData;
using DalnoDex.Core.Services.Administration;
using DalnoDex.Core.Services.Application;
using DalnoDex.Core.Services.Authentication;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Services.Examination;
using DalnoDex.Core.Services.Users;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;
using DalnoDex.Core.Utils.TimeSync;
using Livet;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace DalnoDex.Common.Scenarios;

/// <summary>
/// This is view model scenario base class.
/// </summary>
public class ViewModelScenarioBase : ScenarioBase
{
    /// <summary>
    /// Callback type used by ShowMenu for logout, so the caller decides what logging out does.
    /// </summary>
    public delegate void SimpleCallBack();

    /// <summary>
    /// Initialize instance.
    /// </summary>
    /// <param name="viewModelScenarioBase">viewModelScenarioBase</param>
    public ViewModelScenarioBase(ViewModelScenarioBase viewModelScenarioBase)
        : base(viewModelScenarioBase)
    {
        // The follow-on scenario shares the same main window view model, so it keeps driving the
        // same window as the scenario it was built from.
        MainWindowViewModel = viewModelScenarioBase.MainWindowViewModel;
    }

    /// <summary>
    /// Initialize instance.
    /// </summary>
    /// <param name="environmentService"></param>
    /// <param name="mainWindowViewModel"></param>
    public ViewModelScenarioBase(IEnvironmentService environmentService, MainWindowViewModel mainWindowViewModel)
        : base(environmentService)
    {
        MainWindowViewModel = mainWindowViewModel;
    }

    /// <summary>
    /// Get application main window view model.
    /// </summary>
    public MainWindowViewModel MainWindowViewModel { get; }

    /// <summary>
    /// Get or set current content ViewModel.
    /// </summary>
    public ViewModel CurrentContent
    {
        // Reads and writes go straight through to the main window, so setting this replaces the
        // screen on display; every Show method relies on it.
        get => MainWindowViewModel.CurrentContent;
        set => MainWindowViewModel.CurrentContent = value;
    }

    /// <summary>
    /// Shutdown the application.
    /// </summary>
    protected virtual void Shutdown()
    {
        // Closing the main window lets the normal window-closing path end the application;
        // Shutdown is called directly only when there is no main window.
        if (Application.Current.MainWindow != null)
        {
            Application.Current.MainWindow.Close();
        }
        else
        {
            Application.Current.Shutdown();
        }
    }

    /// <summary>
    /// Show startup
    /// </summary>
    /// <returns></returns>
    protected virtual Task ShowStartup()
    {
        // Puts a plain message screen up before the machine check runs.
        CurrentContent = new MessageViewModel
        {
            Message = { Value = T("Scenario_StartupMessage1") }
        };

        Logger.Success("ShowStartup");

        // Returns a one-second delay rather than a completed task, so a caller that awaits it
        // keeps the message on screen for at least that long.
        return Task.Delay(1000); // NOTE: 画面表示のために必要かも。
    }

    /// <summary>
    /// Show the clietn check.
    /// </summary>
    /// <returns></returns>
    protected virtual Task<bool> ShowMachineCheck()
    {
        // Four checkers run in this order: OS type, disk size, audio output device and audio input
        // device; the ClientCheckViewModel runs them and raises CompletedEvent or FailedEvent.
        var checkers = new List<Core.Domains.Checkers.IChecker>();
        var checkerOs = new Core.Domains.Checkers.OsChecker(Core.Domains.Checkers.OsType.Windows);
        checkers.Add(checkerOs);

        var checkerDisk = new Core.Domains.Checkers.DiskSizeChecker(1000000000, 1500000000);
        checkers.Add(checkerDisk);

        var checkerWaveOut = new Core.Domains.Checkers.WaveOutChecker();
        checkers.Add(checkerWaveOut);

        var checkerWaveIn = new Core.Domains.Checkers.WaveInChecker();
        checkers.Add(checkerWaveIn);

        // The task gives true on CompletedEvent and false on FailedEvent; TrySetResult lets
        // whichever event fires first decide, and later events are ignored without throwing.
        var source = new TaskCompletionSource<bool>();

        var viewModel = new ClientCheckViewModel(checkers);
        CurrentContent = viewModel;
        viewModel.Check();

        viewModel.CompletedEvent += (() =>
        {
            Logger.Success("ShowMachineCheck");
            source.TrySetResult(true);
        });

        viewModel.FailedEvent += (() =>
        {
            Logger.Info("ShowMachineCheck=Failed");
            source.TrySetResult(false);
        });

        viewModel.Title.Value = T("Scenario_StartupMessage2");

        // If neither event fires, the returned task never completes and an awaiting scenario stays
        // on this screen.
        return source.Task;
    }

    /// <summary>
    /// Checks application version with MasterServer.
    /// </summary>
    /// <returns></returns>
    protected async Task CheckApplicationVersion(string baseUrl, string productName)
    {
        Logger.Info("CheckApplicationVersion Start");

        var checkVersionService = new CheckVersionService(baseUrl, productName);
        var hasNeedUpdate = await checkVersionService.HasNeedUpdateAsync();

        // No update needed: the method returns and the caller carries on.
        if (!hasNeedUpdate)
        {
            Logger.Success("CheckApplicationVersion");
            return;
        }

        // 更新が必要な場合はユーザに確認
        var result = MessageBox.Show(T("Scenario_RequireUpdate"), T("Scenario_Information"), MessageBoxButton.YesNo, MessageBoxImage.Information);
        // Answering No ends the process with exit code 1 at once; answering Yes starts
        // DownloadUpdate and returns to the caller.
        if (result == MessageBoxResult.No)
        {
            Environment.Exit(1);
        }

        checkVersionService.DownloadUpdate();
    }

    /// <summary>
    /// Sync remote server data to local.
    /// </summary>
    /// <param name="baseUrl"></param>
    /// <param name="macAddress"></param>
    /// <param name="commonKey"></param>
    /// <returns></returns>
    protected Task<bool> SyncData(string baseUrl, string macAddress, string commonKey, bool skippable = true)
    {
        // The task gives true when the sync completes, false when the user presses skip, and is
        // faulted with the sync's exception on ErrorEvent.
        var source = new TaskCompletionSource<bool>();

        //progress
        var progressViewModel = new ProgressViewModel(skippable);
        CurrentContent = progressViewModel;
        progressViewModel.Message.Value = Resources.Scenario_StartupMessage3;

        // Downloads go into the environment's data folder, and the endpoint path is passed as a
        // fixed string together with the base URL, MAC address and common key.
        var downloadService = new DownloadService(baseUrl, EnvironmentService.GetDataFolder(), macAddress, "/client/cat_download", commonKey);

        var dataSync = new Core.Domains.Data.DataSync(downloadService, EnvironmentService, macAddress, baseUrl, commonKey);
        dataSync.CompleteEvent += (() =>
        {
            Logger.Success("SyncData");
            source.TrySetResult(true);
        });

        dataSync.ErrorEvent += (Exception e) =>
        {
            source.TrySetException(e);
        };

        dataSync.ProgressEvent += (() =>
        {
        });

        // This token is what lets the skip button stop the running sync.
        var cancellationTokenSource = new CancellationTokenSource();
        dataSync.Sync(cancellationTokenSource.Token);

        // Skip cancels the token, sets Enabled to false and gives false; because every outcome
        // uses TrySetResult or TrySetException, a late complete or error event after a skip cannot
        // change the result, and a skip after completion has no effect.
        progressViewModel.SkipEvent += () =>
        {
            cancellationTokenSource.Cancel();
            dataSync.Enabled = false;
            source.TrySetResult(false);
        };

        return source.Task;
    }

    /// <summary>
    /// Show the login view, and wait for the user login.
    /// </summary>
    /// <param name="authenticationService"></param>
    /// <returns></returns>
    protected virtual Task<User?> ShowLogin(IAuthenticationService authenticationService)
    {
        // Clears the user-specific logger fields, so log lines written from here on are not
        // attributed to the previous user; GetMenu sets them again after login.
        Logger.UserPath = null;
        Logger.UserId = null;
        Logger.UserService = null;

        var loginViewModel = new LoginViewModel();
        var result = new TaskCompletionSource<User?>();

        // Runs once per login attempt. Only a non-null user completes the task. A null user shows
        // the failure message, and a WebException is logged and shown as a communication error.
        // Exceptions of any other type are not caught by this handler.
        loginViewModel.LoginEvent += async (loginId, password) =>
        {
            try
            {
                var user = await authenticationService.AuthenticateUserAsync(loginId, password);

                // ユーザが存在していたら終了
                if (user != null)
                {
                    Logger.Info("Login=Success, UserId=" + user.UserId);
                    result.TrySetResult(user);
                    return;
                }

                // NOTE: ユーザが存在しないエラーを表示
                loginViewModel.Message.Value = T("LoginView_FailureMessage");
            }
            catch (WebException e)
            {
                Logger.Exception(e);
                await loginViewModel.ShowCommunicationError(null);
            }

            // NOTE: UI画面操作を表現するためのディレイ
            await Task.Delay(1000);
            // Reached only on the failure paths: after the one-second wait the form is no longer
            // busy and the message is cleared, so a failure message stays visible for about one
            // second before the next attempt.
            loginViewModel.IsBusy.Value = false;
            loginViewModel.Message.Value = null;
        };

        loginViewModel.CloseEvent += () =>
        {
            Logger.Info("Login=Close");

            // Closing the login screen ends the process with exit code 0, so the returned task
            // never completes on this path.
            Environment.Exit(0);
        };

        CurrentContent = loginViewModel;
        Logger.Success("ShowLogin");

        return result.Task;
    }

    /// <summary>
    /// User menu.
    /// </summary>
    /// <param name="user"></param>
    /// <param name="baseUrl"></param>
    /// <returns></returns>
    protected virtual async Task<MenuResponse> GetMenu(User user, string baseUrl, string macAddress)
    {
        // From here on, log output is attributed to this user and goes to a per-user log path
        // built from the user id and the MAC address.
        Logger.UserPath = EnvironmentService.GetUserLogPath(user.UserId, macAddress);
        Logger.UserId = user.UserId;

        var getMenuService = new Core.Services.Examination.MenuService(user, macAddress, baseUrl);
        var menuResponse = await getMenuService.GetMenuAsync();
        Logger.Success("GetMenu");

        return menuResponse;
    }

    /// <summary>
    /// User menu.
    /// </summary>
    /// <param name="user"></param>
    /// <param name="menuResponse"></param>
    /// <returns></returns>
    protected virtual Task<ExaminationListItem> ShowMenu(User user, MenuResponse menuResponse, SimpleCallBack closeMenuCallBack)
    {
        // The task completes only when an examination is chosen. Logout does not complete it and
        // instead calls the supplied callback.
        var source = new TaskCompletionSource<ExaminationListItem>();

        var viewModel = new MenuViewModel(user, false);
        // The examination list is set before the view is shown, and the server's menu message is
        // set just after.
        viewModel.List1.Value = menuResponse.ExaminationList;
        viewModel.StartExaminationEvent += (examinationItem) =>
        {
            Logger.Info("Select=Examination");
            source.TrySetResult(examinationItem);
        };
        viewModel.LogoutEvent += () =>
        {
            closeMenuCallBack();
        };

        CurrentContent = viewModel;
        viewModel.Message.Value = menuResponse.Message;
        Logger.Info("ShowMenu=Success");

        return source.Task;
    }

    /// <summary>
    /// Show sound check.
    /// </summary>
    /// <param name="examinationItem"></param>
    /// <returns></returns>
    protected Task<bool> ShowSoundCheck(ExaminationListItem examinationItem)
    {
        // The devices are checked synchronously first. A missing playback or recording device
        // shows an error and returns an already-completed false task without ever showing the
        // sound check screen.
        var waveOutChecker = new Core.Domains.Checkers.WaveOutChecker();
        waveOutChecker.Check();
        if (waveOutChecker.Result == false)
        {
            MessageBox.Show(CbtExceptionType.NotRecognizeSoundPlayDeviceOnStarting.ErrorMessage(), T("Common_Error"), MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            return Task.FromResult(false);
        }

        var waveInChecker = new Core.Domains.Checkers.WaveInChecker();
        waveInChecker.Check();
        if (waveInChecker.Result == false)
        {
            MessageBox.Show(CbtExceptionType.NotRecognizeSoundRecordingDeviceOnStarting.ErrorMessage(), T("Common_Error"), MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            return Task.FromResult(false);
        }

        var source = new TaskCompletionSource<bool>();

        // The task completes true only when the user confirms the check; there is no false path
        // from this screen.
        var viewModel = new SoundCheckViewModel();
        viewModel.CheckedEvent += (() =>
        {
            source.TrySetResult(true);
        });

        CurrentContent = viewModel;

        return source.Task;
    }

    /// <summary>
    /// UserAggregateServiceをロードする。
    /// 試験の途中から再開する場合、ユーザ情報のバックアップは行わない。
    /// </summary>
    /// <returns></returns>
    protected UserAggregateService LoadUserAggregateService(User user, string commonKey, ExaminationListItem examinationItem, string macAddress, bool isInstraction = false)
    {
        // Chooses the data source. For example, if the status is not Finished, a local record
        // exists, a server Response is present and IsResponseOverride is false, the local record
        // is kept; if IsResponseOverride is true, the server data replaces it. If the status is
        // Finished and this is not instruction mode, nothing is loaded and a fresh record is built
        // below.
        Core.Models.UserData.UserAggregateData? userAggregateData = null;

        var userService = new UserAggregateService(EnvironmentService, user.UserId, macAddress, commonKey);

        if (examinationItem.TakeExamStatus != Core.Models.Menu.ExaminationItemStatus.Finished || isInstraction)
        {
            userAggregateData = userService.LoadUserAggregateData(examinationItem.Skill, macAddress, examinationItem.ReservationId);
            if (userAggregateData != null)
            {
                Logger.Info("LoadUserAggregateData=Local");
            }

            if (examinationItem.Response != null)
            {
                if (userAggregateData == null || examinationItem.IsResponseOverride)
                {
                    // If the server JSON has an "encrypted" field equal to 1, its "data" string is
                    // AES-decrypted with the common key; otherwise the whole Response string is
                    // deserialized. In both cases the MAC address is overwritten with this
                    // machine's.
                    var json = JObject.Parse(examinationItem.Response);
                    var data = (json["encrypted"] != null && (int)json["encrypted"] == 1) ? AesUtil.Decrypt((string)json["data"]!, commonKey) : examinationItem.Response;
                    userAggregateData = CoreJsonConverter.DeserializeObject<Core.Models.UserData.UserAggregateData>(data);
                    userAggregateData.MacAddress = macAddress;
                    Logger.Info("LoadUserData=Server");
                }
            }
        }

        // Instruction mode always starts with an empty UserDataList but carries over the start and
        // finish flags and times from any loaded record, so earlier answers are dropped while the
        // start and finish state survives.
        if (isInstraction)
        {
            var tmp = userAggregateData;
            userAggregateData = new UserAggregateData
            {
                UserDataList = new List<UserData>(),
                Skill = examinationItem.Skill,
                UserId = user.UserId,
                MacAddress = macAddress,
                ReservationId = examinationItem.ReservationId,
                CreatedAt = DateTime.Now,
                UpdatedAt = DateTime.Now
            };
            if (tmp != null)
            {
                userAggregateData.IsStart = tmp.IsStart;
                userAggregateData.IsFinish = tmp.IsFinish;
                userAggregateData.StartedAt = tmp.StartedAt;
                userAggregateData.FinishedAt = tmp.FinishedAt;
            }
        }
        else if (userAggregateData == null)
        {
            // Fallback when neither the local store nor the server supplied data.
            userAggregateData = new UserAggregateData
            {
                UserDataList = new List<UserData>(),
                Skill = examinationItem.Skill,
                UserId = user.UserId,
                MacAddress = macAddress,
                ReservationId = examinationItem.ReservationId,
                CreatedAt = DateTime.Now,
                UpdatedAt = DateTime.Now
            };
        }

        // NOTE 試験開始→終了→再度試験を開始した場合に、過去の試験データを上書きをしないようにデータをバックアップする。
        if (
            examinationItem.TakeExamStatus == ExaminationItemStatus.Finished &&
            userService.LoadUserAggregateData(examinationItem.Skill, macAddress, examinationItem.ReservationId) != null &&
            examinationItem.Skill != "A" &&
            examinationItem.Skill != "E"
        )
        {
            // A backup is taken only when the item is Finished, a local record exists on disk
            // (read again here, separately from the load above) and the skill is neither "A" nor
            // "E". This happens before the new data is assigned to the service.
            userService.Backup(examinationItem.Skill, macAddress, examinationItem.ReservationId);
        }

        // The returned service carries this data for LoadUserData and OnStartExamination.
        userService.UserAggregateData = userAggregateData;

        return userService;
    }

    /// <summary>
    /// UserServiceからユーザ情報をロードする。
    /// </summary>
    /// <param name="user"></param>
    /// <param name="examinationItem"></param>
    /// <returns></returns>
    protected UserData LoadUserData(User user, ExaminationListItem examinationItem, UserAggregateService userService, int partIndex, PartItem partItem, string macAddress)
    {
        UserData? userData = null;

        // A count of at least partIndex + 1 means an entry already exists at partIndex; for
        // example, partIndex 1 needs a count of 2 or more.
        if (userService.UserAggregateData!.UserDataList.Count >= (partIndex + 1))
        {
            userData = userService.UserAggregateData.UserDataList.ElementAt(partIndex);
        }

        if (userData != null)
        {
            // An existing entry is handed back marked as resumed, not replaced.
            userData.IsResume = true;
        }

        if (userData == null)
        {
            userData = new Core.Models.UserData.UserData
            {
                UserId = user.UserId,
                LoginId = user.LoginId,
                CurrentSkill = examinationItem.Skill,
                MacAddress = macAddress,
                ReservationId = examinationItem.ReservationId,
                CreatedAt = DateTime.Now,
                UpdatedAt = DateTime.Now,
                PartIndex = partIndex,
                GroupStatementList = partItem.GroupStatementId
            };

            Logger.Info("LoadUserData=New");

            // Statement counts chain across parts: if part 0 starts at 0 with MaxStatementCount
            // 10, part 1 starts at 10; if part 1 has a maximum of 15, part 2 starts at 25.
            // DoneStatementCount starts from the same value.
            if (partIndex > 0)
            {
                // The previous part's entry must already be in the list; with partIndex 2 and only
                // one entry, ElementAt throws here.
                var prevUserData = userService.UserAggregateData.UserDataList.ElementAt(partIndex - 1);
                userData.previousPartStatementCount = prevUserData.MaxStatementCount;
                userData.StatementCountOnStart = prevUserData.StatementCountOnStart + prevUserData.MaxStatementCount;
                userData.DoneStatementCount = userData.StatementCountOnStart;
            }

            // A new entry must be appended exactly at the end, so its position in the list equals
            // partIndex.
            if (userService.UserAggregateData.UserDataList.Count != partIndex)
            {
                throw new CbtException(CbtExceptionType.InvalidPartIndex);
            }

            userService.UserAggregateData.UserDataList.Add(userData);
        }

        return userData;
    }

    /// <summary>
    /// ShowFinish
    /// </summary>
    /// <param name="user"></param>
	/// <param name="setting"></param>
    /// <returns></returns>
    protected Task<bool> ShowFinish(User user, Setting setting, UserAggregateService userService, bool isShowScore = false)
    {
        var source = new TaskCompletionSource<bool>();
        // isShowScore is passed through to the view model along with the setting and the user
        // service.
        var viewModel = new FinishViewModel(setting, userService, isShowScore);
        CurrentContent = viewModel;
        // Uses the value of the first entry in the finish result messages; an empty collection
        // makes First throw.
        viewModel.Message.Value = setting.Finish.Result.Messages.First().Value;
        // The score report button gives false and the close button gives true, so the caller can
        // tell which one was pressed.
        viewModel.ScoreReportEvent += (() =>
        {
            source.TrySetResult(false);
        });

        viewModel.CloseEvent += (() =>
        {
            source.TrySetResult(true);
        });

        Logger.Success("ShowFinish");

        return source.Task;
    }

    /// <summary>
    /// Open admin settings window.
    /// </summary>
    /// <param name="settings"></param>
    /// <returns></returns>
    protected Task ShowAdminConnect(DalnoDex.Core.Models.ClientSettings settings)
    {
        var source = new TaskCompletionSource<bool>();

        var viewModel = new ConnectViewModel(settings);
        CurrentContent = viewModel;

        // Settings are reloaded from storage before the edits are applied, so only the edited
        // fields change. Master mode stores the master base URL; otherwise the IP and port are
        // stored. The mode flag is saved in both cases.
        viewModel.ConnectEvent += () =>
        {
            DalnoDex.Core.Models.ClientSettings.Load();

            if (!viewModel.IsMasterMode.Value)
            {
                DalnoDex.Core.Models.ClientSettings.Default.Ip = viewModel.Ip.Value;
                DalnoDex.Core.Models.ClientSettings.Default.Port = viewModel.Port.Value;
            }
            else
            {
                DalnoDex.Core.Models.ClientSettings.Default.MasterBaseUrl = viewModel.MasterBaseUrl.Value;
            }

            DalnoDex.Core.Models.ClientSettings.Default.MasterMode = viewModel.IsMasterMode.Value;
            DalnoDex.Core.Models.ClientSettings.Save();

            source.TrySetResult(true);
        };

        return source.Task;
    }

    /// <summary>
    /// ClientからMasterServerに送信する。
    /// </summary>
    /// <param name="baseUrl"></param>
    protected Task<bool> Upload(string baseUrl, string macAddress, string postParamMacAddress, string commonKey)
    {
        var source = new TaskCompletionSource<bool>();

        //progress
        var progressViewModel = new ProgressViewModel(false);
        // This progress screen cannot be skipped, so the task ends only through the complete or
        // error event.
        progressViewModel.Message.Value = $"Uploading....";
        CurrentContent = progressViewModel;

        var dataUpload = new Core.Domains.Data.DataUpload(EnvironmentService, macAddress, baseUrl, postParamMacAddress, commonKey);
        dataUpload.CompleteEvent += (() =>
        {
            source.TrySetResult(true);
        });

        dataUpload.ErrorEvent += ((e) =>
        {
            Logger.Exception(e);
            source.TrySetException(e);
        });

        // Each progress event copies the upload's total and done counts onto the progress bar.
        dataUpload.ProgressEvent += (() =>
        {
            progressViewModel.Maximum.Value = dataUpload.UploadCount.Value;
            progressViewModel.Progress.Value = dataUpload.UploadedCount.Value;
        });

        dataUpload.Upload();

        // Sets the bar once right after the upload starts, so it shows the counts before the first
        // progress event arrives.
        progressViewModel.Maximum.Value = dataUpload.UploadCount.Value;
        progressViewModel.Progress.Value = dataUpload.UploadedCount.Value;

        return source.Task;
    }

    /// <summary>
    /// データの削除
    /// </summary>
    /// <returns></returns>
    protected async Task Delete()
    {
        // Cancel is the default button; any result other than Cancel goes on to delete.
        MessageBoxResult r = MessageBox.Show(
            Resources.Scenario_DataDelete_Confirm,
            Resources.Common_Confirm,
            MessageBoxButton.OKCancel,
            MessageBoxImage.Warning,
            MessageBoxResult.Cancel
        );

        if (r == MessageBoxResult.Cancel)
        {
            return;
        }

        var progressViewModel = new ProgressViewModel(false);
        // A maximum of 1 lets a single step fill the bar once the delete succeeds.
        progressViewModel.Maximum.Value = 1;
        CurrentContent = progressViewModel;

        var dataDelete = new Core.Domains.Data.DataDelete(EnvironmentService);

        // Deleteのエラーの可能性۝人の操作を考慮し、結果通知の早さよりもエラーハンドルを優先した実装
        try
        {
            // The delete is awaited inside the try, so its failure is logged and shown as a
            // failure message and is not rethrown to the caller.
            await dataDelete.DeleteDataFolderAsync();
            progressViewModel.Progress.Value = progressViewModel.Maximum.Value;
            MessageBoxUtil.Show("Success", "Delete", MessageBoxButton.OK, MessageBoxUtilStatus.Success);
        }
        catch (Exception e)
        {
            Logger.Exception(e);
            MessageBoxUtil.Show("Error", "Delete", MessageBoxButton.OK, MessageBoxUtilStatus.Failure);
        }
    }

    /// <summary>Show result.</summary>
    protected Task ShowResult(string macAddress, User user, string baseUrl, ExaminationListItem examinationItem, string commonKey)
    {
        var service = new MasterService(macAddress, user, baseUrl);
        // The result is fetched before the view is built, so the view is created with the response
        // already in hand.
        var resultResponse = service.GetResult(examinationItem.ReservationId, commonKey);

        var result = new TaskCompletionSource<bool>();
        var viewModel = new ResultViewModel(resultResponse);
        viewModel.CloseEvent += (() =>
        {
            result.TrySetResult(true);
        });

        CurrentContent = viewModel;

        return result.Task;
    }

    /// <summary>
    /// 試験開始したことを通知する。
    /// </summary>
    /// <param name="reservationNotificationService"></param>
    /// <param name="userAggregateService"></param>
	protected void OnStartExamination(IReservationNotificationService reservationNotificationService, UserAggregateService userAggregateService)
    {
        Logger.Info("OnStartExamination");

        // The start flag and start time are saved before the server is notified, so the local
        // record shows the start even while the notification keeps failing.
        userAggregateService.UserAggregateData!.IsStart = 1;
        userAggregateService.UserAggregateData.StartedAt = DateTime.Now;

        userAggregateService.SaveAll();

        // Each failure shows the communication error dialog: Cancel ends the process and any other
        // button retries at once. The loop ends only when NotifyStart succeeds.
        while (true)
        {
            try
            {
                reservationNotificationService.NotifyStart(userAggregateService.GetUserResponsePath());
                Logger.Info("NotifyStart=Success, To=Primary");
                break;
            }
            // NOTE: ネットワークエラーは、 WebException
            catch (Exception e)
            {
                CommunicationError(e);

                Logger.Info("Retry");
                continue;
            }
        }

        Logger.Success("OnStartExamination");
    }

    /// <summary>
    /// サーバ側の集計に使用するため、試験の進捗状況を送信する。
    /// </summary>
    /// <param name="reservationNotificationService"></param>
    /// <param name="userAggregateService"></param>
	protected void OnProgressExamination(IReservationNotificationService reservationNotificationService, UserAggregateService userAggregateService)
    {
        Logger.Info("OnProgressExamination");

        // A nonzero IsFinish skips both the notification and the time check.
        if (userAggregateService.UserAggregateData!.IsFinish != 0)
        {
            // 途中でサーバが試験終了を送っていないか確認している。
            // サーバで試験終了を送っていたのなら、これ以上はサーバにデータを送信してはいけない。
            return;
        }

        ManagementUtil.PrintProcessMemoryUsed();

        try
        {
            reservationNotificationService.NotifyProgressAsync(userAggregateService.GetUserResponsePath());
            Logger.Info("NotifyProgress=Success");
        }
        catch (Exception)
        {
            // NOTE: ネットワークエラーは無視する。
        }

        // The time check runs after every notification attempt, whether it succeeded or failed.
        CheckTimeSync();
    }

    private void CheckTimeSync()
    {
        // NOTE: 試験中に1分以上の時刻のズレが発生したら、試験を中断する
        if (TimeSyncUtil.HasPreviousTimeSet && !TimeSyncUtil.PreviousElapsedTimeDiffInTolerance)
        {
            // The condition tests the previous TimeSyncUtil measurement, and Check runs only after
            // it, so a drift found by this call's Check is acted on at the next progress
            // notification.
            Logger.Error(string.Format("TimeSync is out of Tolerance, diff={0}s, tolerance={1}s", TimeSyncUtil.PreviousElapsedTimeDiff.TotalSeconds, TimeSyncUtil.Tolerance.TotalSeconds));
            // The CbtException is not caught here and goes up through OnProgressExamination to its
            // caller.
            throw new CbtException(CbtExceptionType.InvalidTimeSync, "サーバとの時刻同期にズレが生じました。");
        }
        TimeSyncUtil.Check();
    }

    /// <summary>
    /// Show the communication error.
    /// </summary>
    protected void CommunicationError(
        Exception? e = null,
        string? message = null,
        MessageBoxButton buttonType = MessageBoxButton.OKCancel
    )
    {
        Logger.Error("CommunicationError");

        if (e != null)
        {
            Logger.Exception(e);
        }

        // A message from the caller replaces the default localized communication error text.
        var text = message ?? T("Common_CommunicationError");
        var r = MessageBoxUtil.Show(
            text,
            Resources.Common_Error,
            buttonType,
            MessageBoxUtilStatus.Warning
        );

        // Cancel ends the process with exit code 0; any other button returns to the caller, which
        // lets OnStartExamination's loop retry.
        if (r == MessageBoxResult.Cancel)
        {
            Environment.Exit(0);
        }
    }
}
