/*
 * Runs a kiosk-style exam client from start-up to the end of each exam session. The constructor
 * installs global keyboard and mouse hooks on their own STA thread. Run loads settings, registers
 * with the master to get the MAC and IP address, picks BaseUrl, syncs time and downloads media,
 * then hands control to MainLoop. MainLoop runs login, consent, video, user settings and an
 * endless menu loop in which each exam part runs through StartPart, and the results are uploaded.
 * BaseUrl and MacAddress are written by Run and read by nearly every later step, so Run must
 * finish its set-up before MainLoop starts.
 */
using DalnoDex.Common.Controls;
using DalnoDex.Common.ViewModels;
using DalnoDex.Common.VerticalTypeset.Utils;
using DalnoDex.Common.VerticalTypeset.ViewModels;
using DalnoDex.Common.Scenarios;
using DalnoDex.Common.Utils;
using DalnoDex.Core.Domains.Checkers;
using DalnoDex.Core.Domains.Checkers.Time;
using DalnoDex.Core.Domains.Data;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Models.UserData;
using DalnoDex.Core.Repositories;
using DalnoDex.Core.Services.Administration;
using DalnoDex.Core.Services.Authentication;
using DalnoDex.Core.Services.Examination;
using DalnoDex.Core.Services.Media;
using DalnoDex.Core.Services.Users;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Kiosk;
using DalnoDex.Core.Utils.TimeSync;
using DalnoDex.FrontEnd.Zenledor.Logics;
using DalnoDex.FrontEnd.Zenledor.ViewModels;
using DalnoDex.Common.VerticalTypeset.Services;
using DalnoDex.Common.VerticalTypeset.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DalnoDex.Common.Behaviors;
using System.Diagnostics;
using System.Linq;

namespace DalnoDex.FrontEnd.Zenledor.Scenarios
{
    /// <summary>
    /// Scenario that owns the main window content; each screen is shown by assigning a view model
    /// to CurrentContent and awaiting a TaskCompletionSource that the view model's events complete.
    /// </summary>
    public class ZenledorScenario : ServerClientableScenarioBase
    {
        /// <summary>
        /// Initial value only; Run replaces it with the master or client URL from ClientSettings
        /// and copies it into EnvironmentService.BaseUrl.
        /// </summary>
        public string BaseUrl { get; private set; } = "http://127.0.0.1:8080/api";
        /// <summary>
        /// Key passed to the CBT DownloadService and to DataSettingService for every part.
        /// </summary>
        private const string CommonKey = "YOUR_COMMON_KEY";

        public ZenledorMainWindowViewModel ViewModel { get; }
        /// <summary>
        /// Set from the AutoMasterRegistration result in Run; stays null if that call throws, and
        /// that null is then passed to every service built afterwards.
        /// </summary>
        public string MacAddress { get; private set; }
        public string IpAddress { get; private set; }

        public ZenledorScenario(ZenledorMainWindowViewModel viewModel, Core.Services.Environment.IEnvironmentService environmentService) : base(environmentService, viewModel)
        {
            ViewModel = viewModel;

            // The event blocks the constructor until the hook thread has created both hooks, so
            // GlobalKeyboardHook.Current and GlobalMouseHook.Current are set before MainLoop calls
            // StopHooking or StartHooking on them.
            using (var objCreated = new ManualResetEventSlim())
            {
                // Global hooks are created on this dedicated thread, and Dispatcher.Run keeps a
                // message loop running on it for the life of the process.
                var thread = new Thread(() =>
                {
                    GlobalKeyboardHook.Create(typeof(ZenledorScenario), "Zenledor");
                    // Tab is left unblocked while other keys stay under the hook's control.
                    GlobalKeyboardHook.Current.IsBlockTab = false;

                    GlobalMouseHook.Create(typeof(ZenledorScenario), "Zenledor");

                    // Signalled before Dispatcher.Run, which does not return, so the waiting
                    // constructor can continue.
                    objCreated.Set();
                    Dispatcher.Run();
                });

                // WPF dispatchers need an STA thread; marking it as a background thread stops it
                // from keeping the process alive after the UI closes.
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();

                DalnoDex.Core.Utils.AppUtil.Window = System.Windows.Application.Current.MainWindow;

                // The using block disposes the event only after this wait returns, which happens
                // after Set has been called.
                objCreated.Wait();
            }
        }

        /// <summary>
        /// Order matters: the client settings file is created if absent, its path is set before
        /// Load, and registration has to run before BaseUrl is chosen and before the discovery,
        /// time sync and media steps that need MacAddress.
        /// </summary>
        public override async void Run()
        {
            ViewModel.WindowState.Value = WindowState.Normal;
            ViewModel.WindowStyle.Value = WindowStyle.SingleBorderWindow;

            DiagnosticUtil.Print();

            // Writes a default client settings file when none exists, so the Load below always has
            // a file to read.
            DalnoDex.FrontEnd.Zenledor.Models.BralaRelClientSettings.CreateIfNotExists(EnvironmentService.GetClientSettingPath());

            DalnoDex.Core.Models.ClientSettings.FilePath = EnvironmentService.GetClientSettingPath();
            DalnoDex.Core.Models.ClientSettings.Load();
            // 8080 is passed as the port argument; Save writes the loaded (or defaulted) server
            // settings straight back to disk.
            DalnoDex.Core.Models.ServerSettings.Load(EnvironmentService.GetServerSettingPath(), 8080);
            DalnoDex.Core.Models.ServerSettings.Default.Save();

            DalnoDex.Common.Utils.ImeUtil.UseOldIme();
            
            DalnoDex.Core.Utils.Kiosk.KeyUtil.DisableAccessibilityHotKeys();

            await ShowStartup();

            try
            {
                // Item1 is the MAC address and Item2 the IP address. Any failure is only logged,
                // so start-up goes on without them.
                var result = await AutoMasterRegistration();

                MacAddress = result.Item1;
                IpAddress = result.Item2;
            }
            catch (Exception e)
            {
                Core.Utils.Logger.Exception(e);
            }

            // Master mode talks to MasterBaseUrl directly; otherwise the client-side URL from
            // ClientSettings is used.
            BaseUrl = ClientSettings.Default.MasterMode ? ClientSettings.Default.MasterBaseUrl : ClientSettings.Default.BaseUrl();
            EnvironmentService.BaseUrl = BaseUrl;

            GlobalDiscoveryService.Setup(BaseUrl, MacAddress);
            DalnoDex.Common.Utils.AppManager.Current.StartWatcher();

            // Server time is read from the /app/server_time endpoint of the chosen base URL in the
            // given ISO-like format.
            await TimeSyncUtil.InitializeAsync(new HttpTimeGetter(new Uri($"{BaseUrl}/app/server_time"), "yyyy-MM-ddTHH:mm:ssZ"));

            // Blocks start-up until every media file, including the explanation video used by
            // ShowVideo, has been checked and downloaded.
            await ShowMediaDownload(BaseUrl, MacAddress);

            // Not awaited: MainLoop is async void and runs until it hands off to the other
            // executable or shuts down.
            MainLoop();
        }

        /// <summary>
        /// Hands the session over to the BeltaLor executable in the parent of this assembly's
        /// folder, then shuts this application down. Shutdown runs on every path, even when the
        /// folder is null, the file is missing or the start fails.
        /// </summary>
        private void StartupBeltaLor()
        {
            var directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (directory != null)
            {
                var path = Path.Combine(directory, "..", "DalnoDex.FrontEnd.BeltaLor.exe");

                if (File.Exists(path))
                {
                    try
                    {
                        Process.Start(path);
                    }
                    catch (Exception e)
                    {
                        Logger.Exception(e);

                        MessageBoxUtil.Show("起動に失敗しました。", "エラー", MessageBoxButton.OK, MessageBoxUtilStatus.Error);
                    }
                }
            }

            Shutdown();
        }

        /// <summary>
        /// Runs the OS, disk space and time sync checks and shows their results. Every path returns
        /// true, and only the case where both the OS and disk checks fail calls Shutdown.
        /// </summary>
        protected override async Task<bool> ShowMachineCheck()
        {
            var checkers = new List<IChecker>();

            // Checker order is relied on below: index 0 is the OS check and index 1 the disk
            // check.
            var osChecker = new OsChecker(OsType.Windows10); // info
            checkers.Add(osChecker);

            var diskSizeChecker = new DiskSizeChecker(1_000_000_000, 0); // info
            checkers.Add(diskSizeChecker);

            var timeGetter = new HttpTimeGetter(new Uri($"{BaseUrl}/app/server_time"), "yyyy-MM-ddTHH:mm:ssZ");
            var timeSyncChecker = new TimeSyncChecker(timeGetter, TimeSpan.FromSeconds(3), TimeSpan.FromDays(1), TimeSpan.FromSeconds(10)); // info
            checkers.Add(timeSyncChecker);

            var viewModel = new ClientCheckViewModel(checkers);
            ViewModel.CurrentContent = viewModel;
            viewModel.Title.Value = Resources.Scenario_StartupMessage2;

            // Checks run on a worker thread so the UI stays responsive; the time check is awaited
            // inside that task.
            await Task.Run(async () =>
            {
                osChecker.Check();
                diskSizeChecker.Check();

                await timeSyncChecker.CheckAsync();
            });

            // Results were written off the UI thread, so each checker is told to raise its change
            // notification again to refresh the view.
            foreach (var checker in viewModel.CheckerList)
            {
                checker.ForceNotify();
            }

            // Leaves the results on screen for one second before any message box appears.
            await Task.Delay(1000);

            if (checkers.All(x => x.Result))
            {
                Logger.Success(nameof(ShowMachineCheck));

                return true;
            }

            // Reached only when at least one check failed: disk passed → the resource warning;
            // disk failed but OS passed → the generic warning; both failed → the version message
            // and shutdown.
            if (checkers[1].Result)
            {
                MessageBox.Show(Resources.ClientCheckView_Message_Result_Warning_OS);
            }
            else if (checkers[0].Result)
            {
                MessageBox.Show("起動時チェックに警告があります。環境を確認してください。");
            }
            else
            {
                MessageBox.Show(Resources.Scenario_NotEnoughAppVersion);

                Shutdown();
            }

            return true;
        }

        /// <summary>
        /// メイン
        /// </summary>
        private async void MainLoop()
        {
            // Hooks stay off during login and are turned on again after a successful login. This
            // method calls itself again after a sound check, which restarts the whole flow from
            // the login screen.
            GlobalKeyboardHook.Current.StopHooking();
            GlobalMouseHook.Current.StopHooking();

            ViewModel.WindowState.Value = WindowState.Normal;
            ViewModel.WindowStyle.Value = WindowStyle.SingleBorderWindow;

            InputUtil.SetInputMethodRoma();

            // Fire-and-forget: the proxy is enabled two seconds after the login screen appears,
            // without waiting for login to finish.
            Task.Run(async () =>
            {
                Logger.Info("ログイン画面表示後に2秒待機", nameof(MainLoop));

                await Task.Delay(TimeSpan.FromSeconds(2));

                ProxyUtil.EnableProxy();
            });
            
            var remoteAuthenticationService = new RemoteAuthenticationService(BaseUrl, MacAddress);

            User user;

            try
            {
                // Cancelling the login surfaces as TaskCanceledException, which hands control to
                // the other executable.
                user = await ShowLogin(remoteAuthenticationService);
            }
            catch (TaskCanceledException)
            {
                StartupBeltaLor();

                return;
            }

            GlobalKeyboardHook.Current.StartHooking();
            GlobalMouseHook.Current.StartHooking();

            // Once logged in, the window becomes maximized and borderless for the exam.
            ViewModel.WindowState.Value = WindowState.Maximized;
            ViewModel.WindowStyle.Value = WindowStyle.None;
            
            // Shared 600-second budget for consent and video: ShowConsent returns what is left,
            // and ShowVideo counts down from that.
            var remainTime = 600;

            // The confirmation dialog appears only when at least one of the four confirm name
            // fields is non-blank. Only an explicit false result aborts; a null dialog result lets
            // the flow continue.
            if (!(string.IsNullOrWhiteSpace(user.ConfirmFirstName) && string.IsNullOrWhiteSpace(user.ConfirmFirstNameRuby) && string.IsNullOrWhiteSpace(user.ConfirmFamilyName) && string.IsNullOrWhiteSpace(user.ConfirmFamilyNameRuby)))
            {
                var result = new PersonalInfoWindow() { FamilyNameText = user.ConfirmFamilyName, FamilyNameRubyText = user.ConfirmFamilyNameRuby, FirstNameText = user.ConfirmFirstName, FirstNameRubyText = user.ConfirmFirstNameRuby }.ShowDialog();
                if (false.Equals(result))
                {
                    StartupBeltaLor();

                    return;
                }
            }

            try
            {
                // Example: consent given after 120 ticks returns 480, so the video gets 8:00. If
                // the countdown runs out, 0 is returned and the video is skipped.
                remainTime = await ShowConsent(remainTime);
            }
            catch (TaskCanceledException)
            {
                await Logout();
                StartupBeltaLor();

                return;
            }

            if (remainTime > 0)
            {
                await ShowVideo(remainTime);
            }
            
            var userSetting = await ShowUserSetting(user);
            
            // Sets the romaji input flag through the current dispatcher, using the input method
            // chosen on the settings screen.
            await Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => {
                Core.Utils.Logger.Info($"SetInputMethod={userSetting.InputMethodType}", nameof(MainLoop));
                
                InputKanaBehavior.ForceRoman = userSetting.InputMethodType == DalnoDex.Common.Utils.InputMethodType.Roma;
            }));

            // Each pass fetches the menu again, so statuses changed by a finished or reset exam
            // show up on the next pass.
            while (true)
            {
                var menuResponse = await GetMenu(user);

                ExaminationListItem examinationItem;

                try
                {
                    // Both logout and the five-minute menu timeout cancel this task and lead to
                    // logout and hand-off.
                    examinationItem = await ShowMenu(user, menuResponse);
                }
                catch (TaskCanceledException)
                {
                    await Logout();
                    StartupBeltaLor();

                    return;
                }

                // An item without a reservation runs the sound check instead and restarts MainLoop
                // from login.
                if (examinationItem.ReservationId == null)
                {
                    await SoundCheck();
                    MainLoop();
                    return;
                }

                // Items that are finished and allow a score report only show the result. The URL
                // passed here is the opposite choice from the one Run made for BaseUrl.
                if (examinationItem.TakeExamStatus >= ExaminationItemStatus.Finished && examinationItem.ScoreReport == ScoreReportType.Enable)
                {
                    await ShowResult(MacAddress, user, ClientSettings.Default.MasterMode ? ClientSettings.Default.BaseUrl() : ClientSettings.Default.MasterBaseUrl, examinationItem, "YOUR_SUMMARY_COMMON_KEY");
                }
                else
                {
                    // Also set as the logger's user service, so later logging can use this user's
                    // aggregate data.
                    var userAggregateService = LoadUserAggregateService(user, menuResponse, examinationItem);
                    DalnoDex.Core.Utils.Logger.UserService = userAggregateService;

                    // A master URL is given only outside master mode, matching Upload, which
                    // notifies the master only in that case.
                    var reservationNotificationService = new ReservationNotificationService(BaseUrl, user, MacAddress, examinationItem.ReservationId, menuResponse.CommonKey, ClientSettings.Default.MasterMode ? null : ClientSettings.Default.MasterBaseUrl);
                    var downloadService = new DownloadService(BaseUrl, EnvironmentService.GetProductFolder(), MacAddress, "/reservation/cbt_download", CommonKey);

                    Setting setting = null;
                    var restart = false;

                    // Parts run in order. The setting fetched for the last part is kept and later
                    // passed to ShowFinish.
                    for (var partIndex = 0; partIndex < examinationItem.PartList.Count; partIndex++)
                    {
                        var partItem = examinationItem.PartList.ElementAt(partIndex);
                        var dataSettingService = new DataSettingService(new RemoteExaminationRepository($"{examinationItem.Path}/data-setting", downloadService), partItem.Part, CommonKey);
                        setting = await dataSettingService.FetchSettingAsync(Encoding.UTF8.GetString(DalnoDex.Common.VerticalTypeset.Properties.Resources.Text_bralarel));

                        // StartPart returns normally both when a part is completed and when the
                        // part was already finished earlier (FinishType > 0).
                        try
                        {
                            await StartPart(user, menuResponse, examinationItem, reservationNotificationService, userAggregateService, partIndex, setting, downloadService);
                        }
                        catch (AggregateException e)
                        {
                            // A missing tablet arrives here as an AggregateException wrapping
                            // TaskCanceledException, from Task.Wait on a cancelled task. That case
                            // restarts from the menu; any other inner exception is rethrown.
                            Logger.Exception(e);

                            foreach (var innerException in e.InnerExceptions)
                            {
                                if (innerException is TaskCanceledException)
                                {
                                    restart = true;
                                    break;
                                }
                            }

                            if (!restart)
                            {
                                throw;
                            }
                        }
                        catch (CbtException e)
                        {
                            Logger.Exception(e);

                            // Both "unable to start" and "unable to continue" (raised by the exam
                            // view's ErrorEvent) are recoverable and return to the menu; any other
                            // CbtException type is rethrown.
                            if (e.CbtExceptionType == CbtExceptionType.UnableToStartToTakeExam)
                            {
                                restart = true;
                            }

                            if (e.CbtExceptionType == CbtExceptionType.UnableToContinueToTakeExam)
                            {
                                restart = true;
                            }

                            if (!restart)
                            {
                                throw;
                            }
                        }

                        if (restart)
                        {
                            break;
                        }
                    }

                    // Skips finishing and upload and goes back to fetching the menu, leaving the
                    // saved partial data for a later resume.
                    if (restart)
                    {
                        continue;
                    }

                    // Marks the aggregate as finished and saves it before upload, so the finish
                    // state is on disk while the upload is being retried.
                    userAggregateService.UserAggregateData.FinishedAt = DateTime.Now;
                    userAggregateService.UserAggregateData.IsFinish = 1;

                    userAggregateService.SaveAll();

                    // Only reachable when PartList is empty, because each loop pass assigns
                    // setting.
                    if (setting == null)
                    {
                        throw new Exception("setting is null");
                    }

                    var logUploadService = new LogUploadService(BaseUrl, MacAddress);

                    // The log upload result is only logged; a failure does not stop the flow.
                    var result = await logUploadService.UploadLogAsync(DalnoDex.Core.Utils.Logger.LogPath, user);
                    Core.Utils.Logger.Info($"LogUpload={(result ? "Success" : "Failed")}", nameof(MainLoop));

                    // Retries the upload without limit; every failure is reported through
                    // CommunicationError before the next attempt.
                    while (true)
                    {
                        try
                        {
                            await Upload(reservationNotificationService, userAggregateService);
                            break;
                        }
                        catch (Exception e)
                        {
                            CommunicationError(e);
                        }
                    }

                    // Deleting local user data is retried every 100 ms for as long as it throws
                    // IOException; other exceptions propagate.
                    while (true)
                    {
                        try
                        {
                            userAggregateService.Delete();

                            break;
                        }
                        catch (IOException)
                        {
                            await Task.Delay(100);
                        }
                    }

                    // When ShowFinish returns false the result screen is shown, then the finish
                    // screen again, until ShowFinish returns true.
                    while (!await ShowFinish(user, setting, userAggregateService, examinationItem.ScoreReport == ScoreReportType.Enable))
                    {
                        await ShowResult(MacAddress, user, ClientSettings.Default.MasterMode ? ClientSettings.Default.BaseUrl() : ClientSettings.Default.MasterBaseUrl, examinationItem, "YOUR_SUMMARY_COMMON_KEY");
                    }
                }
            }
        }

        /// <summary>
        /// ログアウト
        /// </summary>
        /// <returns></returns>
        private async Task Logout()
        {
            // Shows a progress message while the tablet screen is cleared.
            var vm = new MessageViewModel();
            vm.Message.Value = "ログアウト処理中...";
            
            CurrentContent = vm;

            await TabletManager.ClearScreenAsync();
        }

        /// <summary>
        /// Points the logger at this user's log path before the menu request, so that request and
        /// everything after it are logged for the user.
        /// </summary>
        private async Task<MenuResponse> GetMenu(User user)
        {
            Logger.UserPath = EnvironmentService.GetUserLogPath(user.UserId, MacAddress);
            Logger.UserId = user.UserId;
            
            var menuResponse = await new MenuService(user, MacAddress, BaseUrl).GetMenuAsync();

            // Adds 1-based numbering to the display names, e.g. "Reading" at index 0 becomes "1.
            // Reading".
            for (var x = 0; x < menuResponse.ExaminationList.Count; x++)
            {
                menuResponse.ExaminationList[x].ExaminationName = (x + 1) + ". " + menuResponse.ExaminationList[x].ExaminationName;
            }

            Logger.Info("GetMenu=Success", nameof(GetMenu));

            return menuResponse;
        }

        /// <summary>
        /// Progress runs 0..count×100, with each media file adding up to 100. Example: with 3 files
        /// and the second at 40%, the bar shows 140 of 300.
        /// </summary>
        private async Task ShowMediaDownload(string baseUrl, string macAddress)
        {
            var viewModel = new ProgressViewModel(false) { Message = { Value = "メディアダウンロード中" } };
            CurrentContent = viewModel;

            var mediaService = new MediaService(baseUrl, macAddress);

            // A synchronous call, so the UI thread waits here until the media list comes back.
            var mediaResponse = mediaService.CheckVersion();
            var totalMediaCount = 0;

            // DoEvents pumps the WPF queue so the bar repaints during this long-running method.
            viewModel.Maximum.Value = mediaResponse.Medias.Count * 100;
            
            WpfUtil.DoEvents();

            foreach (var mediaItem in mediaResponse.Medias)
            {
                await mediaService.CheckAndDownload(mediaItem, EnvironmentService.GetMediaFilePath(mediaItem.Name), (sender, args) =>
                {
                    viewModel.Progress.Value = totalMediaCount * 100 + args.ProgressPercentage;

                    Core.Utils.Logger.Info($"media progress: {mediaItem.Name} {args.ProgressPercentage}", nameof(ShowMediaDownload));

                    WpfUtil.DoEvents();
                });

                // Moves the bar to the completed boundary after each file, even if the last
                // progress callback reported less than 100.
                totalMediaCount++;
                
                viewModel.Progress.Value = totalMediaCount * 100;
                WpfUtil.DoEvents();
            }
        }

        /// <summary>
        /// Completes with the seconds left when consent is given, 0 when the countdown goes past
        /// zero, or cancelled when the user cancels.
        /// </summary>
        private Task<int> ShowConsent(int remainTime)
        {
            var vm = new ConsentViewModel();

            ViewModel.CurrentContent = vm;

            var taskCompletionSource = new TaskCompletionSource<int>();

            // The lambda captures the remainTime parameter, which the timer decrements, so it
            // reads the current remaining seconds, not 600.
            vm.ConsentEvent += () => taskCompletionSource.TrySetResult(remainTime);
            vm.CancelEvent += () => taskCompletionSource.TrySetCanceled();

            // Shown as m:ss, e.g. 600 → "10:00"; only the minutes and seconds parts of the
            // TimeSpan are shown.
            var remainTimeSpan = new TimeSpan(0, 0, 0, remainTime);
            vm.RemainTime.Value = $"{remainTimeSpan.Minutes}:{remainTimeSpan.Seconds:D2}";

            var timer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromSeconds(1),
            };
            // Ticks every second on the UI dispatcher. The first completion wins, and any later
            // TrySetResult call is ignored.
            timer.Tick += (sender, args) =>
            {
                remainTime--;

                if (remainTime < 0)
                {
                    taskCompletionSource.TrySetResult(0);
                }

                remainTimeSpan = new TimeSpan(0, 0, 0, remainTime);
                vm.RemainTime.Value = $"{remainTimeSpan.Minutes}:{remainTimeSpan.Seconds:D2}";
            };
            timer.Start();

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Plays the explanation video with the time left after consent. The task completes with
        /// true either on Next or when the countdown goes past zero; it never completes with false.
        /// </summary>
        private Task<bool> ShowVideo(int remainTime)
        {
            var vm = new VideoViewModel(EnvironmentService.GetMediaFilePath("explanation.mp4"));

            ViewModel.CurrentContent = vm;

            var taskCompletionSource = new TaskCompletionSource<bool>();

            vm.NextEvent += (sender, args) =>
            {
                taskCompletionSource.TrySetResult(true);
            };

            var remainTimeSpan = new TimeSpan(0, 0, 0, remainTime);
            vm.RemainTime.Value = $"{remainTimeSpan.Minutes}:{remainTimeSpan.Seconds:D2}";

            var timer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromSeconds(1),
            };
            // Same countdown as ShowConsent, but timing out finishes with true instead of 0.
            timer.Tick += (sender, args) =>
            {
                remainTime--;

                if (remainTime < 0)
                {
                    taskCompletionSource.TrySetResult(true);
                }

                remainTimeSpan = new TimeSpan(0, 0, 0, remainTime);
                vm.RemainTime.Value = $"{remainTimeSpan.Minutes}:{remainTimeSpan.Seconds:D2}";
            };

            timer.Start();
            
            return taskCompletionSource.Task;
        }
        
        /// <summary>
        /// Completes when the settings screen raises NextEvent, returning the setting just loaded
        /// from the service that screen was given. The service here has no common key.
        /// </summary>
        private Task<BralaRelUserSetting> ShowUserSetting(User user)
        {
            var bralarelUserService = new BralaRelUserService(EnvironmentService, user.UserId, MacAddress, null);
            var vm = new UserSettingViewModel(bralarelUserService);

            ViewModel.CurrentContent = vm;

            var taskCompletionSource = new TaskCompletionSource<BralaRelUserSetting>();

            vm.NextEvent += () => taskCompletionSource.TrySetResult(bralarelUserService.LoadBralaRelUserSetting());

            return taskCompletionSource.Task;
        }
        
        /// <summary>
        /// Waits for the user to pick an exam. Logout or five minutes without a choice cancels the
        /// returned task, and resets are handled inside without completing it.
        /// </summary>
        private async Task<ExaminationListItem> ShowMenu(User user, MenuResponse menuResponse)
        {
            var taskCompletionSource = new TaskCompletionSource<ExaminationListItem>();

            // Copies the display name from the menu response into the user object used later in
            // this scenario.
            user.Username = menuResponse.Name;

            var vm = new ViewModels.MenuViewModel(user, false);
            vm.List1.Value = menuResponse.ExaminationList;
            vm.StartExaminationEvent += examinationItem =>
            {
                Logger.Info($"Select=Examination", nameof(ShowMenu));

                taskCompletionSource.TrySetResult(examinationItem);
            };
            vm.LogoutEvent += () => taskCompletionSource.TrySetCanceled();
            // Asks for confirmation, then resets the reservation on the master. On success the
            // item is set back to NotStart locally; nothing changes until the next GetMenu.
            vm.ResetEvent += async item => {

                if (MessageBoxUtil.Show("リセットを行いますが、よろしいですか。", "確認", MessageBoxButton.OKCancel, MessageBoxUtilStatus.Light) == MessageBoxResult.OK)
                {
                    var masterService = new MasterService(MacAddress, user, ClientSettings.Default.MasterBaseUrl);

                    if (await masterService.ResetAsync(item.ReservationId))
                    {
                        item.TakeExamStatus = ExaminationItemStatus.NotStart;

                        MessageBoxUtil.Show("リセットに成功しました．", "確認", MessageBoxButton.OK, MessageBoxUtilStatus.Normal);
                    }
                    else
                    {
                        MessageBoxUtil.Show("リセットに失敗しました．", "確認", MessageBoxButton.OK, MessageBoxUtilStatus.Light);
                    }
                }
            };

            ViewModel.CurrentContent = vm;

            vm.Message.Value = menuResponse.Message;

            Logger.Info($"ShowMenu=Success", nameof(ShowMenu));

            // Fires once after 300,000 ms (five minutes). The using block disposes the timer when
            // the await returns, which also covers an exam chosen before timeout.
            using (var timer = new System.Timers.Timer(300_000))
            {
                timer.Elapsed += (sender, args) =>
                {
                    if (timer != null && timer.Enabled)
                    {
                        timer.Stop();
                    }

                    Logger.Info("Menu=Timeout", nameof(ShowMenu));

                    // Has no effect if the user already picked an exam or logged out.
                    taskCompletionSource.TrySetCanceled();
                };
                timer.Start();

                return await taskCompletionSource.Task;
            }
        }

        /// <summary>
        /// Completes only after the user confirms the sound check; there is no cancel path.
        /// </summary>
        private Task SoundCheck()
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();

            var vm = new SoundCheckViewModel();
            vm.CheckedEvent += () => taskCompletionSource.TrySetResult(true);

            ViewModel.CurrentContent = vm;

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Picks the source of the aggregate data. A started exam tries the local file first, then
        /// the server response; otherwise a new empty aggregate is built.
        /// </summary>
        private BralaRelUserService LoadUserAggregateService(User user, MenuResponse menuResponse, ExaminationListItem examinationItem)
        {
            UserAggregateData userAggregateData = null;

            var bralaRelUserService = new BralaRelUserService(EnvironmentService, user.UserId, MacAddress, menuResponse.CommonKey);

            if (examinationItem.TakeExamStatus != ExaminationItemStatus.NotStart)
            {
                userAggregateData = bralaRelUserService.LoadUserAggregateData(examinationItem.Skill, MacAddress, examinationItem.ReservationId);

                if (userAggregateData != null)
                {
                    Logger.Info("LoadUserAggregateData=Local", nameof(LoadUserAggregateService));
                }

                // Server data marked encrypted (encrypted == 1) is decrypted from its data field
                // with the menu's common key; otherwise the whole response is parsed as it is.
                if (userAggregateData == null && examinationItem.Response != null)
                {
                    var json = JObject.Parse(examinationItem.Response);

                    userAggregateData = Core.Utils.Json.CoreJsonConverter.DeserializeObject<UserAggregateData>(((json["encrypted"] != null && (int)(json["encrypted"]) == 1) ? AesUtil.Decrypt((string)(json["data"]), menuResponse.CommonKey) : examinationItem.Response));
                    // Server data is rebound to this machine's MAC address.
                    userAggregateData.MacAddress = MacAddress;

                    Logger.Info("LoadUserAggregateData=Server", nameof(LoadUserAggregateService));
                }
            }

            if (userAggregateData == null)
            {
                Logger.Info("LoadUserAggregateData=New", nameof(LoadUserAggregateService));

                userAggregateData = new UserAggregateData
                {
                    UserDataList = new List<UserData>(),

                    Skill = examinationItem.Skill,
                    UserId = user.UserId,
                    LoginId = user.LoginId,
                    MacAddress = MacAddress,
                    ReservationId = examinationItem.ReservationId,
                    CreatedAt = DateTime.Now,
                    UpdatedAt = DateTime.Now,
                };
            }

            // For an exam that has not started, any local file left from before is backed up, and
            // the new aggregate built above is used in its place.
            if (examinationItem.TakeExamStatus == ExaminationItemStatus.NotStart)
            {
                if (bralaRelUserService.LoadUserAggregateData(examinationItem.Skill, MacAddress, examinationItem.ReservationId) != null)
                {
                    bralaRelUserService.Backup(examinationItem.Skill, MacAddress, examinationItem.ReservationId);
                }
            }

            bralaRelUserService.UserAggregateData = userAggregateData;

            return bralaRelUserService;
        }

        /// <summary>
        /// Returns the UserData stored at partIndex and marks it as a resume, or builds and appends
        /// a new entry when there is none.
        /// </summary>
        private UserData LoadUserData(User user, ExaminationListItem examinationItem, UserAggregateService userService, int partIndex, PartItem partItem)
        {
            UserData userData = null;

            // The entry at partIndex exists only if the list holds at least partIndex + 1 items;
            // e.g. 2 items cover parts 0 and 1.
            if (userService.UserAggregateData.UserDataList.Count >= partIndex + 1)
            {
                userData = userService.UserAggregateData.UserDataList.ElementAt(partIndex);
            }

            if (userData != null)
            {
                userData.IsResume = true;
            }

            if (userData == null)
            {
                userData = new UserData
                {
                    UserId = user.UserId,
                    LoginId = user.LoginId,
                    CurrentSkill = examinationItem.Skill,
                    MacAddress = MacAddress,
                    ReservationId = examinationItem.ReservationId,
                    CreatedAt = DateTime.Now,
                    UpdatedAt = DateTime.Now,

                    PartIndex = partIndex,
                    GroupStatementList = partItem.GroupStatementId
                };

                Logger.Info("LoadUserData=New", nameof(LoadUserData));

                // A new entry is appended only when it lands exactly at partIndex, so UserDataList
                // index and part index stay equal. A gap or overlap throws InvalidPartIndex.
                if (userService.UserAggregateData.UserDataList.Count != partIndex)
                {
                    throw new CbtException(CbtExceptionType.InvalidPartIndex);
                }

                userService.UserAggregateData.UserDataList.Add(userData);
            }

            // Entries always take the aggregate's MAC address, including resumed ones.
            userData.MacAddress = userService.UserAggregateData.MacAddress;

            return userData;
        }

        /// <summary>
        /// Loads one part's questions and user responses, builds the exam logic and view, then
        /// waits until the view reports finished or error.
        /// </summary>
        private async Task StartPart(User user, MenuResponse menuResponse, ExaminationListItem examinationItem, ReservationNotificationService reservationNotificationService, BralaRelUserService userService, int partIndex, Setting setting, DownloadService downloadService)
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();

            var partItem = examinationItem.PartList.ElementAt(partIndex);

            // With no tablet, cancelling and calling Wait throws AggregateException wrapping
            // TaskCanceledException, which MainLoop treats as a restart from the menu.
            if (!TabletManager.Sdk.IsConnectDevice())
            {
                MessageBoxUtil.Show("タブレットが接続されていません", "エラー", MessageBoxButton.OK, MessageBoxUtilStatus.Light);

                taskCompletionSource.SetCanceled();

                taskCompletionSource.Task.Wait();

                return;
            }

            var progressViewModel = new ProgressViewModel(false);
            ViewModel.CurrentContent = progressViewModel;

            var userData = LoadUserData(user, examinationItem, userService, partIndex, partItem);

            // Parts already finished in earlier sessions are skipped so a resumed exam continues
            // with the next part.
            if (userData.FinishType > 0)
            {
                taskCompletionSource.TrySetResult(true);

                return;
            }

            progressViewModel.Message.Value = Resources.Scenario_LoadingGroupStatement;

            var repositories = new List<IExaminationRepository>();
            // One repository per group statement, each under the exam path plus the statement id.
            foreach (var groupStatementId in partItem.GroupStatementId)
            {
                var repository = new RemoteExaminationRepository($"{examinationItem.Path}/{groupStatementId}", downloadService);
                repositories.Add(repository);
            }

            var bulkPartedLoader = new BulkPartedLoader(EnvironmentService, menuResponse.CommonKey);
            bulkPartedLoader.ProgressEvent += () =>
            {
                progressViewModel.Maximum.Value = bulkPartedLoader.Maximum;
                progressViewModel.Progress.Value = bulkPartedLoader.Loaded;
                progressViewModel.Message.Value = string.Format(Resources.Scenario_LoadingGroupStatementProgress, bulkPartedLoader.Loaded, bulkPartedLoader.Maximum);
            };
            var questions = await bulkPartedLoader.LoadQuestions(repositories);

            // The short delays give the dispatcher a chance to render each progress message before
            // the next step.
            await Task.Delay(10);

            progressViewModel.Message.Value = Resources.Scenario_LoadingUserData;

            await Task.Delay(10);

            // Builds the responses from the loaded questions and userData before the index is
            // reset to 0.
            ResponseFactory.CreateResponses(userData, questions, false);

            Logger.Info("Response=Success", nameof(StartPart));

            ResponseFactory.UpdateIndex(questions, 0);

            Logger.Info($"Adjustment=Questions", nameof(StartPart));

            Logger.Info($"Prepare=Logic", nameof(StartPart));

            progressViewModel.Message.Value = Resources.Scenario_LoadingLogic;

            await Task.Delay(10);

            // Logic events report start and progress to the reservation service and save user data
            // whenever the main statement changes.
            var logic = new ZenledorExaminationLogic(setting, userData, EnvironmentService, questions, userService, examinationItem);

            logic.StartEvent += data =>
            {
                OnStartExamination(reservationNotificationService, userService, true);
            };

            logic.Moved += (sender, args) =>
            {
                OnProgressExamination(reservationNotificationService, userService);
            };

            // Save errors are logged and not rethrown, so the exam keeps running even if saving
            // fails.
            logic.MovedMainStatement += (sender, args) =>
            {
                try
                {
                    userService.SaveUserData(userData);
                }
                catch (Exception e)
                {
                    Logger.Exception(e);
                }
            };

            await Task.Delay(10);

            Logger.Info("Prepare=ViewModel", nameof(StartPart));

            progressViewModel.Message.Value = Resources.Scenario_LoadingGenerateUI;

            await Task.Delay(10);

            var vm = new VerticalExamViewModel(logic, userService.LoadBralaRelUserSetting());

            vm.FinishedEvent += () => taskCompletionSource.TrySetResult(true);
            // Faults the awaited task with UnableToContinueToTakeExam, which MainLoop catches and
            // handles by going back to the menu.
            vm.ErrorEvent += () => taskCompletionSource.TrySetException(new CbtException(CbtExceptionType.UnableToContinueToTakeExam, "Cant continue examination"));

            ViewModel.CurrentContent = vm;

            DalnoDex.Core.Utils.Logger.Info("StartExamination=Success", nameof(StartPart));

            await taskCompletionSource.Task;
        }

        /// <summary>
        /// Notifies the cache server first and the master only outside master mode. Exceptions
        /// propagate to MainLoop's retry loop.
        /// </summary>
        private async Task Upload(ReservationNotificationService reservationNotificationService, UserAggregateService userService)
        {
            await reservationNotificationService.NotifyFinishAsync(userService.GetUserResponsePath());

            Logger.Info("Upload=Success, To=Cache", nameof(Upload));

            if (!ClientSettings.Default.MasterMode)
            {
                await reservationNotificationService.MasterNotifyFinishAsync(userService.GetUserResponsePath());

                Logger.Info("Upload=Success, To=Master", nameof(Upload));
            }
        }
    }
}
