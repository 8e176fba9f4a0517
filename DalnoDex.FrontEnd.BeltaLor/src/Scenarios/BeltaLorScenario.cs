/*
 * Takes a kiosk-style exam client from startup through repeated exam sessions. Run prepares the
 * process: it installs global keyboard and mouse hooks on their own STA thread, sets network
 * protocols, timeouts and the window, and validates and registers the machine. It then builds the
 * remote and local clients, checks the application version, syncs the standalone apps and hands
 * control to MainLoop. MainLoop repeats landing and login, then runs an inner loop that fetches
 * the exam menu, picks an exam (by the user or automatically within a connected series), runs it,
 * reports the finish and shows results. RemoteClient, BaseUrl, Machine and _standaloneApps carry
 * state between these steps, and many network failures go through CommunicationError and retry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Windows;
using System.Windows.Threading;
using DalnoDex.Common.Scenarios;
using DalnoDex.Common.Utils;
using DalnoDex.Core.Clients;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Login;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Services.Application;
using DalnoDex.Core.Services.Examination;
using DalnoDex.Core.Services.Users;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Http;
using DalnoDex.Core.Utils.Kiosk;
using DalnoDex.FrontEnd.BeltaLor.Scenarios.SubScenarios;
using DalnoDex.FrontEnd.BeltaLor.Scenarios.SubScenarios.Lorvevik;
using DalnoDex.FrontEnd.BeltaLor.ViewModels;
using DalnoDex.Core.Models.UserResponse;
using DalnoDex.Core.Services.Login;
using DalnoDex.Common.Controls;
using DalnoDex.Common.ViewModels;
using DalnoDex.Core.Models.StandaloneApp;
using DalnoDex.FrontEnd.BeltaLor.Utils;
using ColorInverseService = DalnoDex.Common.Services.ColorInverseService;
using MenuService = DalnoDex.FrontEnd.BeltaLor.Services.MenuService;

namespace DalnoDex.FrontEnd.BeltaLor.Scenarios
{
    /// <summary>
    /// RemoteClient, LocalClient, CurrentContent, CommunicationError, T, Shutdown and InitSetting
    /// are used without being declared here, so they come from ServerClientableScenarioBase.
    /// </summary>
    class BeltaLorScenario : ServerClientableScenarioBase
    {
        /// <summary>
        /// Reads and writes EnvironmentService.BaseUrl directly, so it is a separate value from
        /// BaseUrl below; MainLoop writes it after the landing screen.
        /// </summary>
        public String AppServerUrl { get { return EnvironmentService.BaseUrl; } set { EnvironmentService.BaseUrl = value; } }
        /// <summary>
        /// Server URL used for machine validation, the version check and RemoteClient creation;
        /// MainLoop rebuilds RemoteClient at the start of a session whenever the client's URL no
        /// longer matches this value.
        /// </summary>
        public String BaseUrl { get; set; }

        /// <summary>
        /// Created once and filled in by Run with the MAC address, IP address, common key and
        /// machine key; the same instance goes to the login, exam and finish sub-scenarios.
        /// </summary>
        public Machine Machine { get; } = new Machine();

        /// <summary>
        /// Built by appending the application version right after the fixed prefix, whose trailing
        /// space is the only separator; for example, version 1.2.3 gives the prefix followed by
        /// "1.2.3".
        /// </summary>
        public string MainTitle
        {
            get
            {
                var title = new StringBuilder();
                title.Append("汎用CBT ");
                title.Append(CheckVersionService.AppVersion);
                return title.ToString();
            }
        }

        public BeltaLorScenario(
            Core.Services.Environment.IEnvironmentService environmentService,
            MainWindowViewModel mainWindowViewModel) : base(environmentService, mainWindowViewModel)
        {
        }

        /// <summary>
        /// Set by SyncStandaloneAppsAsync, whose loop exits only on success, so it holds the synced
        /// list before MainLoop first passes it to ShowLandingSubScenario.
        /// </summary>
        private List<StandaloneAppDefinition> _standaloneApps;

        /// <summary>
        /// Callers cannot await Run. The hooks must exist before anything later calls
        /// GlobalKeyboardHook.Current, and Run ends by starting MainLoop, which is not awaited
        /// either.
        /// </summary>
        public override async void Run()
        {
            // クリップボードのクリア
            Clipboard.Clear();

            // The event blocks Run until the hook thread has created both hooks; without the Wait
            // below, later calls on GlobalKeyboardHook.Current or GlobalMouseHook.Current could
            // run before Create.
            using (var objCreated = new ManualResetEventSlim(false))
            {
                // Kioskモード
                var threadTask = new Thread(() =>
                {
                    // Both hooks are created and then stopped at once, so input stays unrestricted
                    // until a login result asks for kiosk mode and MainLoop starts them.
                    GlobalKeyboardHook.Create(typeof(BeltaLorScenario), "BeltaLor");
                    GlobalKeyboardHook.Current.IsBlockCtrlXVCZ = true;
                    GlobalKeyboardHook.Current.StopHooking();
                    GlobalMouseHook.Create(typeof(BeltaLorScenario), "BeltaLor");
                    GlobalMouseHook.Current.StopHooking();
                    // メッセージポンプを実行
                    objCreated.Set();
                    // Dispatcher.Run pumps messages for the life of this thread, which the hooks
                    // installed here rely on; because it does not return, the event must be set
                    // before it and not after.
                    Dispatcher.Run();
                });

                // スレッドをSTAにして実行
                threadTask.SetApartmentState(ApartmentState.STA);
                // As a background thread, it does not keep the process alive once the foreground
                // threads end.
                threadTask.IsBackground = true;
                threadTask.Start();

                // Application.Current.MainWindow is only reachable from the UI thread, so this
                // line has to run on the thread that called Run, not on the hook thread.
                AppUtil.Window = Application.Current.MainWindow;

                // キーボード関連のインスタンス作成は完了したか
                objCreated.Wait();
            }

            
            // ベースURLを設定
            // クラウド版はデフォルト値を差し替えする
            BaseUrl = "https://cbt.example/engine/api/cbt";

            // Default BaseUrl
            if (!string.IsNullOrEmpty(ClientSettings.DefaultBaseUrl))
            {
                // A non-empty setting replaces the built-in URL; a null or empty setting keeps the
                // default.
                BaseUrl = ClientSettings.DefaultBaseUrl;
            }

            // デフォルトエンジン名
            var appName = "BeltaLor";

            // Default EngineName
            if (!string.IsNullOrEmpty(ClientSettings.DefaultEngineName))
            {
                // appName only reaches the first RemoteCbtClient; the client that MainLoop
                // rebuilds on a URL mismatch uses the constructor without an engine name.
                appName = ClientSettings.DefaultEngineName;
            }

            DiagnosticUtil.Print();

            // TLS1.2を生かす(win7だとデフォルトで殺されている)
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // タイトル設定
            MainWindowViewModel.Title.Value = MainTitle;

            // フルスクリーン解除
            MainWindowViewModel.FullScreen(false);

            // ダウンロード用のHttpClient
            var downloadHttpClient = HttpClientService.DownloadInstance;
            // 30秒はTimeoutしやすいので、10分にしておく
            downloadHttpClient.Timeout = TimeSpan.FromSeconds(600);

            // マルチプロセス監視開始
            AppManager.Current.StartWatcher();

            // 起動画面の表示
            CurrentContent = new MessageViewModel()
            {
                Title = { Value = T("StartupView_Message_StartupMessage") }
            };

            // 事前マスタ登録
            Logger.Info("Startup");

            var machineValidationSubScenario = new MachineValidationSubScenario(this);
            // Validation is awaited before the MAC and IP registration, and a false result leads
            // to Shutdown.
            if (!(await machineValidationSubScenario.ShowMachineValidation(BaseUrl)))
            {
                Shutdown();
            }

            // モバイル端末のMacアドレスと、IPアドレスを取得して登録する
            var (macAddress, ipAddress) = await AutoMasterRegistration();

            // The MAC address identifies the machine to RemoteCbtClient and is part of the key for
            // locally saved exam data in MainLoop.
            this.Machine.MacAddress = macAddress;
            this.Machine.IpAddress = ipAddress;
            this.Machine.CommonKey = "YOUR_COMMON_KEY";

            // Both clients read Machine, so they are built only after the MAC address and common
            // key are set; LocalClient takes the common key as it stands at this point.
            RemoteClient = new RemoteCbtClient(Machine.MacAddress, BaseUrl, EngineType.Regular, appName);
            LocalClient = new LocalCbtClient(EnvironmentService, Machine.CommonKey);

            // マシン設定の読込/作成
            var machineSetting = MachineUtil.LoadOrCreateMachineSetting(EnvironmentService);

            // マシンキーを保存しておく
            Machine.MachineKey = machineSetting.MachineKey;

            // The version check is retried until it completes without throwing; each failure goes
            // to CommunicationError before the next attempt.
            while (true)
            {
                try
                {
                    // アプリケーションバージョンの確認
                    var checkVersion = new CheckApplicationVersionSubScenario(this);
                    await checkVersion.CheckApplicationVersionAsync(BaseUrl, "BeltaLor");
                    break;
                }
                catch (Exception ex)
                {
                    // 通信エラー
                    // 通信ができないとはじまらないので、確認させてから上に行くか、終了させる
                    CommunicationError(ex);
                }
            }

            // スタンドアロンアプリの同期
            await SyncStandaloneAppsAsync();

            // Not awaited: Run returns when MainLoop reaches its first incomplete await.
            MainLoop();
        }

        /// <summary>
        /// The outer loop is one user session (reset, landing, login) and the inner loop is the
        /// menu cycle for that user. MainLoop ends only by restarting the application and leaving
        /// through break or return, or when an exception escapes.
        /// </summary>
        private async void MainLoop()
        {
            while (true)
            {
                // Landing can point RemoteClient at another URL. At the next session start, a
                // mismatch swaps it back to BaseUrl. For example, if landing set the client to URL
                // X, then X differs from BaseUrl and a new client on BaseUrl is built.
                if (RemoteClient.BaseUrl != BaseUrl)
                {
                    RemoteClient = new RemoteCbtClient(Machine.MacAddress, BaseUrl, EngineType.Regular);
                }

                // キーボードおよびマウスの状態を通常に戻す
                GlobalKeyboardHook.Current.StopHooking();
                // Undoes the input, IME, accessibility and proxy state that the previous user's
                // session may have changed, so every session starts from the same baseline.
                GlobalMouseHook.Current.StopHooking();
                InputUtil.StopNumLockForceEnabling();
                InputUtil.EnableNumLock();
                ImeUtil.UseOldIme();
                ImeUtil.DisableShowWordComment();
                ImeUtil.DisablePredictionAndLearning();
                KeyUtil.DisableAccessibilityHotKeys();
                TsfUtil.Instance.ActivateMsIme();
                // The proxy stays off through landing and is turned on again about two seconds
                // after the login step begins, by the task started further down.
                ProxyUtil.DisableProxy();

                // ロガーのデータをクリア
                Logger.UserPath = null;
                // Clears the user fields so that log lines written between sessions carry no
                // previous user's id.
                Logger.UserId = null;
                Logger.UserService = null;

                // フルスクリーン解除
                MainWindowViewModel.FullScreen(false);

                // 色反転を強制解除
                ColorInverseService.Current.ForceNormal();

                // 常にカタカナ有効
                InputUtil.SetInputMethodRoma();

                // 再入力モードクリア
                ImeUtil.DisableKanaMode();

                // ローマ字モードを有効化
                BeltaLorMenuViewModel.isRoma = true;

                // Declared outside the try so that, after the catch ends in continue, landingItem
                // is definitely assigned for the code below.
                ShowLandingSubScenario subScenario;
                LandingItem landingItem;
                try
                {
                    subScenario = new ShowLandingSubScenario(this, _standaloneApps);
                    landingItem = await subScenario.ShowLanding();
                }
                catch (Exception ex)
                {
                    // 通信エラー
                    CommunicationError(ex);

                    // メイン画面に戻る
                    continue;
                }

                // Landingからサーバーの設定があれば再設定する
                // 次のログインから使われるようになる
                AppServerUrl = RemoteClient.BaseUrl;
                // Either value from landing rebuilds RemoteClient, and a missing value falls back
                // to the current client's value. For example, Url null and EngineName E gives a
                // client on the same URL with engine E, and AppServerUrl keeps the previous
                // client's URL.
                if (!string.IsNullOrEmpty(landingItem.Url) || !string.IsNullOrEmpty(landingItem.EngineName))
                {
                    AppServerUrl = landingItem.Url ?? RemoteClient.BaseUrl;
                    // The new client is used by the LoginService created below, so it already
                    // applies to this session's login.
                    RemoteClient = new RemoteCbtClient(RemoteClient.MacAddress, landingItem.Url ?? RemoteClient.BaseUrl, EngineType.Regular, landingItem.EngineName ?? RemoteClient.EngineName);
                }

                // ログイン画面はキーボード制御などを有効にして表示したいので、有効化しておく
                GlobalKeyboardHook.Current.StopHooking();
                GlobalMouseHook.Current.StopHooking();

                // ログイン表示後、2秒待ってプロキシを有効化する
                Task.Run(async () =>
                {
                    // The task is not awaited, so the login screen appears at once and the proxy
                    // is enabled on a pool thread about two seconds later, whatever the login
                    // does.
                    Logger.Info("ログイン画面表示後に2秒待機");
                    await Task.Delay(TimeSpan.FromSeconds(2));
                    ProxyUtil.EnableProxy();
                });

                OsCalculatorManager.Current.Stop();

                var loginService = new LoginService(RemoteClient);
                // LoginService is built from the RemoteClient as chosen above, so a server changed
                // on landing takes effect for this login.
                var loginSubScenario = new LoginSubScenario(this);
                LoginResponse result = null;
                try
                {
                    // Going back from the login screen restarts the application, and break then
                    // leaves the outer loop, ending MainLoop.
                    result = await loginSubScenario.ShowLoginAsync(loginService, Machine);
                }
                catch (TaskCanceledException)
                {
                    // ログイン画面で戻る
                    AppUtil.RestartApplication();
                    break;
                }

                // Full screen is switched off and then on again at ApplicationIdle priority, so
                // the switch back happens only after the dispatcher has processed pending
                // higher-priority work such as layout and rendering.
                if (result.NeedsFullscreen)
                {
                    MainWindowViewModel.FullScreen(false);
                    Dispatcher.CurrentDispatcher.Invoke(() =>
                    {
                        MainWindowViewModel.FullScreen(true);
                    }, DispatcherPriority.ApplicationIdle);
                }

                // The enabled flag comes from the login result, while the color style itself is
                // reset to Normal a few lines below.
                ColorInverseService.Current.Enabled = result.EnabledInversion;

                // Only UserId is set on the logger; UserPath and UserService stay null as cleared
                // at the session start.
                User user = result.ToUser();
                Logger.UserId = user.UserId;

                // Nomaかすれ確認試験が実施されたか
                LorvevikExaminationSubScenario.IsConfirmed = false;

                // キーボードおよびマウスの状態を制御
                if (result.NeedsKiosk)
                {
                    // The hooks run only when the login result requires kiosk mode, and they stay
                    // on through the whole inner loop until the next session start stops them.
                    GlobalKeyboardHook.Current.StartHooking();
                    GlobalMouseHook.Current.StartHooking();
                }

                // 試験メニューを取得する前に試験に関するプロパティをリセットしておく
                var isConnectiveExamination = false;
                // isConnectiveExamination and previousExaminationItem carry the last exam across
                // menu passes to detect a connected series; they are reset at every login.
                ExaminationListItem previousExaminationItem = null;

                // 色反転を初期化
                ColorInverseService.Current.ColorStyle = ColorStyles.Normal;

                // 連絡先の確認
                if (!string.IsNullOrWhiteSpace(result.ConfirmFirstName) ||
                    !string.IsNullOrWhiteSpace(result.ConfirmFirstNameRuby) ||
                    !string.IsNullOrWhiteSpace(result.ConfirmFamilyName) ||
                    !string.IsNullOrWhiteSpace(result.ConfirmFamilyNameRuby))
                {
                    // 連絡先を表示
                    var window = new PersonalInfoWindow()
                    {
                        FirstNameText = result.ConfirmFirstName,
                        FirstNameRubyText = result.ConfirmFirstNameRuby,
                        FamilyNameText = result.ConfirmFamilyName,
                        FamilyNameRubyText = result.ConfirmFamilyNameRuby,
                        BirthDayText = result.ConfirmBirthday,
                    };
                    // The message is set before the dialog opens. Only an explicit false from
                    // ShowDialog returns to landing; true or null continues to the menu.
                    window.SetMessage();

                    if (window.ShowDialog() == false)
                    {
                        // キャンセルが押されて閉じられたらメニューまで戻る
                        continue;
                    }
                }

                // メインループ
                while (true)
                {
                    CursorUtil.Clear();

                    // 試験メニューの再取得
                    var menuService = new MenuService(RemoteClient, user);

                    // The menu is fetched again on every pass, so statuses changed by the last
                    // exam are current; a failed fetch is retried after the error dialog.
                    MenuResponse menuResponse;
                    try
                    {
                        menuResponse = await menuService.GetMenuAsync();
                    }
                    catch (Exception ex)
                    {
                        // 通信エラー
                        CommunicationError(ex);

                        // 試験メニューを取得し直す
                        continue;
                    }

                    InitSetting();

                    // NUMLOCKの制御
                    if (result.IsForceNumlock)
                    {
                        // NumLock forcing starts on each menu pass when the login requires it, and
                        // it is stopped only at the next session start.
                        InputUtil.StartNumLockForceEnabling();
                    }

                    WpfUtil.SetNormalView();

                    // NomaかすれField確認試験
                    if (!LorvevikExaminationSubScenario.IsConfirmed && menuResponse.ExaminationList.Any(item => item.ImageConfirmStatus == ImageConfirmStatus.Use))
                    {
                        // Runs at most once per login, because IsConfirmed is cleared at login and
                        // set after this block; it is triggered when any menu exam has
                        // ImageConfirmStatus.Use.
                        Logger.Info("NOMAかすれ確認試験を実施");
                        var lorvevikConfirmSubScenario = new LorvevikExaminationSubScenario(this);
                        var res = await lorvevikConfirmSubScenario.StartAsync(Machine, user, menuResponse);
                        Logger.Info("NOMAかすれ確認試験を終了");
                        // A confirmation finished at an earlier login returns no responses; only a
                        // ChoicesUserResponse is logged, and other response types are ignored.
                        var choices = res.UserAggregateData.Responses.FirstOrDefault()?.UserResponses.First() as ChoicesUserResponse;
                        if (choices != null)
                        {
                            // Only the first choice is logged; empty Choices gives null, which the
                            // interpolation writes as empty text.
                            var checkValue = choices.Choices.FirstOrDefault();
                            Logger.Info($"NOMAかすれ確認試験のチェック: {checkValue}");
                        }
                        LorvevikExaminationSubScenario.IsConfirmed = true;
                    }

                    // ローカルに保存された中断回数の反映
                    foreach (var examination in menuResponse.ExaminationList)
                    {
                        // Saved data is looked up by user id, MAC address and exam. When a record
                        // exists, its SuspendCount replaces the server's value, so the menu shows
                        // the locally recorded suspend count.
                        var examinationData = LocalClient.User(user.UserId, Machine.MacAddress).Response(examination).Load();
                        if (examinationData != null)
                        {
                            examination.SuspendCount = examinationData.SuspendCount;
                        }
                    }

                    // Stays null unless the connected-series check below picks the next exam
                    // automatically.
                    ExaminationListItem selectedExaminationItem = null;

                    // 連続性試験
                    // 直前で選択した試験が、現在の試験メニューにあるなら連続性試験かもしれない
                    if (isConnectiveExamination && menuResponse.ExamGroupProperty != null && previousExaminationItem != null && menuResponse.ExamGroupProperty.TargetReservations.Contains(previousExaminationItem.ReservationId) && menuResponse.ExamGroupProperty.AutoStart == ExamGroupAutoStartType.Enable)
                    {
                        // Auto-start takes the item right after the previous exam in menu order.
                        // With list A, B, C and previous B at index 1, index 2 gives C, which is
                        // taken if it is a target. A previous exam that is not found gives -1 + 1
                        // = 0, so the first item is checked. If the previous exam was last, 3 > 3
                        // fails and the menu is shown.
                        var targetReservaions = menuResponse.ExamGroupProperty.TargetReservations.ToList();
                        // 直前に選択した順番のときは、次をOpenする
                        var previousIndex = menuResponse.ExaminationList.FindIndex(item => item.ReservationId == previousExaminationItem.ReservationId) + 1;
                        if (menuResponse.ExaminationList.Count > previousIndex)
                        {
                            var nextExamination = menuResponse.ExaminationList[previousIndex];
                            if (targetReservaions.Contains(nextExamination.ReservationId))
                            {
                                // この試験系列の次の対象試験なので次を続けて選択
                                selectedExaminationItem = nextExamination;
                            }
                        }
                    }

                    if (selectedExaminationItem == null)
                    {
                        // Showing the menu means the user chose, so the series flag is cleared
                        // before the choice.
                        isConnectiveExamination = false;

                        // 試験メニュー表示
                        var examinationMenuSubScenario = new ExaminationMenuSubScenario(this);

                        try
                        {
                            var selectedExamination = await examinationMenuSubScenario.ShowExaminationMenuAsync(user, menuResponse, result, Machine.MacAddress, CancellationToken.None);
                            // [Summary] shows the exam's summary report and returns to the menu.
                            if (selectedExamination.SelectedAction == SelectedAction.Summary)
                            {
                                await new ShowReportSubScenario(this).ShowSummary(user, selectedExamination.Item);
                                continue;
                            }
                            selectedExaminationItem = selectedExamination.Item;
                        }
                        catch (CbtException cbtException)
                        {
                            // The menu signals these outcomes through CbtException:
                            // FinishCertificate and UserReport show a report and then reload the
                            // menu, and any other type restarts the application.
                            switch (cbtException.CbtExceptionType)
                            {
                                case CbtExceptionType.FinishCertificate:
                                    var showReportSubScenario = new ShowReportSubScenario(this);
                                    await showReportSubScenario.ShowFinishCertificate(user);
                                    break;
                                case CbtExceptionType.UserReport:
                                    var showReportSubScenario2 = new ShowReportSubScenario(this);
                                    await showReportSubScenario2.ShowUserReport(user, menuResponse.UserReport);
                                    break;
                                default:
                                    // アプリケーションを再起動する
                                    Logger.Info("Back to Lnading");
                                    // After the restart call, return ends MainLoop instead of
                                    // reloading the menu.
                                    AppUtil.RestartApplication();
                                    return;
                            }
                            continue;
                        }
                        catch (TaskCanceledException)
                        {
                            // 試験メニュー画面で戻る
                            Logger.Info("Back to Lnading");
                            AppUtil.RestartApplication();
                            return;
                        }
                    }

                    // This relies on TakeExamStatus being ordered so that every value from Finished
                    // up counts as graded; such an exam only shows its result and never starts
                    // again.
                    if (selectedExaminationItem.TakeExamStatus >= ExaminationItemStatus.Finished &&
                        selectedExaminationItem.ScoreReport == ScoreReportType.Enable)
                    {
                        // 試験がすでに受領済かつ表示可ならば試験結果を表示しすぐ終わる
                        while (true)
                        {
                            // Showing the result is retried until it succeeds; continue then goes
                            // back to the menu without starting the exam.
                            try
                            {
                                var showResultSubScenario = new ShowResultSubScenario(this);
                                await showResultSubScenario.ShowResult(user, selectedExaminationItem);
                                break;
                            }
                            catch (Exception ex)
                            {
                                // 通信エラー
                                CommunicationError(ex);

                                // リトライし続ける
                            }
                        }
                        continue;
                    }

                    // 試験開始通知クライアント
                    var receiveExaminationNotificationService = new RegularReservationNotificationService(RemoteClient.Reservations(selectedExaminationItem), user, Machine.CommonKey);

                    // 表示率の特殊対応
                    if (selectedExaminationItem.ExamDisplayRate > 0 && selectedExaminationItem.ExamDisplayRate < 100)
                    {
                        // フルスクリーン解除
                        if (result.NeedsFullscreen)
                        {
                            // Only a display rate strictly between 0 and 100 shrinks the window:
                            // full screen and the aspect lock are released and the width is set
                            // from the rate, for example 80. A rate of 0, or of 100 and above,
                            // leaves the window unchanged.
                            MainWindowViewModel.FullScreen(false);
                        }
                        // アスペクトを解除しておく
                        MainWindowViewModel.IsKeepAspectRadio.Value = false;
                        // 表示率の設定
                        AppUtil.SetWindowWidth(selectedExaminationItem.ExamDisplayRate);
                    }

                    // Both are assigned only when StartAsync succeeds; the finish steps below rely
                    // on those values.
                    UserAggregateService examUserAggregateService = null;
                    Core.Models.Setting.Setting settings = null;
                    var returnToMenu = false;
                    while (true)
                    {
                        // An HttpRequestException is retried after an error dialog given no
                        // exception. CbtException types at or below OFFLINE_DATA_FORMAT_ERROR, and
                        // QUICK_EXIT, go back to the menu; any other type is rethrown out of
                        // MainLoop.
                        try
                        {
                            // 静的試験開始
                            var staticExaminationSubScenario = new StaticExaminationSubScenario(this);
                            (examUserAggregateService, settings) = await staticExaminationSubScenario.StartAsync(Machine, user, menuResponse, selectedExaminationItem, receiveExaminationNotificationService, result);
                            break;
                        }
                        catch (HttpRequestException)
                        {
                            // HTTPリクエストにエラーがあったばあい
                            CommunicationError(null);
                            // リトライする
                        }
                        catch (CbtException ex)
                        {
                            Logger.Exception(ex);
                            // This relies on the enum's numeric order: every type whose value is
                            // no greater than OFFLINE_DATA_FORMAT_ERROR counts as a return to the
                            // menu.
                            if (ex.CbtExceptionType <= CbtExceptionType.OFFLINE_DATA_FORMAT_ERROR)
                            {
                                // 試験メニューに戻る
                                returnToMenu = true;
                                break;
                            }
                            if (ex.CbtExceptionType == CbtExceptionType.QUICK_EXIT)
                            {
                                // そもそも秒で終了した場合は次のログイン時に必ずスキップしない
                                // Nomaが表示されたら無条件で実行するようにするための処置
                                isConnectiveExamination = false;
                                returnToMenu = true;
                                break;
                            }
                            throw;
                        }
                    }

                    if (returnToMenu)
                    {
                        continue;
                    }

                    // 試験サイズを適用している場合はアスペクト比を戻す
                    if (selectedExaminationItem.ExamDisplayRate > 0 && selectedExaminationItem.ExamDisplayRate < 100)
                    {
                        // アスペクトを戻しておく
                        MainWindowViewModel.IsKeepAspectRadio.Value = true;
                        // 表示率の設定
                        AppUtil.RestoreWindow();
                    }

                    // フルスクリーン設定
                    if (result.NeedsFullscreen)
                    {
                        // Restores full screen after the exam, because it may have been released
                        // for the display rate above.
                        MainWindowViewModel.FullScreen(true);
                    }

                    // ログファイルをアップロードする
                    try
                    {
                        // An upload failure of any kind is logged and swallowed, so the finish
                        // report below still runs.
                        await RemoteClient.Apps.LogUploadAsync(Logger.LogPath, user);
                    }
                    catch
                    {
                        Logger.Error("Log upload failed");
                    }

                    // 動的試験の終了報告
                    var finishExaminationScenario = new FinishExaminationSubScenario(this);
                    // Uses the aggregate service and notification service created for this exam;
                    // this step is not wrapped in a retry.
                    await finishExaminationScenario.NotifyFinishAsync(Machine, examUserAggregateService, receiveExaminationNotificationService, selectedExaminationItem);

                    // 試験終了
                    while (true)
                    {
                        // Fetching the rating and showing the finish screen is retried until it
                        // succeeds. Timeouts, which surface as TaskCanceledException, and
                        // HttpRequestException show the timeout message with only an OK button;
                        // any other error shows the generic communication message.
                        try
                        {
                            // まずは試験終了アンケートをうけとる
                            var reservationRating = await RemoteClient.Reservations(selectedExaminationItem).RatingAsync<ReservationRatingResponse>(
                                new
                                {
                                    macAddressOnly = "1"
                                });

                            // 今回の設定に試験終了画面表示対象の試験なら、出す
                            if (settings.Exam.IsFinishShowable)
                            {
                                var showFinishSubScenario = new ShowFinishSubScenario(this);
                                await showFinishSubScenario.ShowFinish(user, settings, examUserAggregateService, reservationRating);
                            }
                            break;
                        }
                        catch (TaskCanceledException ex)
                        {
                            CommunicationError(ex, T("Finish_TimeoutError"), MessageBoxButton.OK);
                        }
                        catch (HttpRequestException ex)
                        {
                            CommunicationError(ex, T("Finish_TimeoutError"), MessageBoxButton.OK);
                        }
                        catch (Exception ex)
                        {
                            CommunicationError(ex, T("Finish_CommunicationError"));
                        }
                    }

                    // 試験終了時に成績表の表示がエンジンの仕様になっている場合
                    if (menuResponse.ShowableScoreReport(selectedExaminationItem))
                    {
                        // The result is shown until it succeeds; continue then goes back to the
                        // menu without recording this exam as the previous one for series
                        // detection.
                        while (true)
                        {
                            try
                            {
                                var showResultSubScenario = new ShowResultSubScenario(this);
                                await showResultSubScenario.ShowResult(user, selectedExaminationItem);
                                break;
                            }
                            catch (Exception ex)
                            {
                                // 通信エラー
                                CommunicationError(ex);

                                // リトライし続ける
                            }
                        }
                        continue;
                    }

                    // 連続性試験の一部だったことがあるかどうか
                    isConnectiveExamination = menuResponse.ExamGroupProperty != null && menuResponse.ExamGroupProperty.TargetReservations.Contains(selectedExaminationItem.ReservationId);
                    previousExaminationItem = selectedExaminationItem;
                }
            }
        }

        /// <summary>
        /// スタンドアロンアプリ一覧情報を取得する
        /// manifest を署名検証したのち、差分があるアプリのみダウンロードを行う
        /// </summary>
        private async Task SyncStandaloneAppsAsync()
        {
            // The path service feeds the download service, which verifies manifests with the
            // embedded-key validator. The distribution service combines these with the list client
            // built on the current RemoteClient.
            var appPathService = new StandaloneAppPathService(EnvironmentService);
            var downloadService = new StandaloneAppDownloadService(
                appPathService,
                StandaloneAppManifestValidator.CreateFromEmbeddedKey);
            var listClient = new StandaloneAppListClient(RemoteClient);
            var distributionService = new StandaloneAppDistributionService(
                listClient,
                appPathService,
                downloadService);

            // Logs the ids of the embedded signing keys, so each sync attempt's log shows which
            // keys are in use.
            Logger.Info($"埋め込み済み manifest 署名鍵: {string.Join(", ", StandaloneAppManifestValidator.GetEmbeddedKeyIds())}");

            var progressVM = new ProgressViewModel(false);
            progressVM.Message.Value = "アプリを更新しています...";
            // A maximum of 100 matches the whole-number percentage computed in the callback below.
            progressVM.Maximum.Value = 100;
            CurrentContent = progressVM;

            // The whole sync is retried until it succeeds, so startup cannot reach MainLoop
            // without a list.
            while (true)
            {
                try
                {
                    _standaloneApps = await distributionService.SyncAsync((totalBytes, downloadedBytes) =>
                    {
                        if (totalBytes > 0)
                        {
                            // Integer division truncates the percentage. For example, 5,242,880 of
                            // 20,971,520 bytes gives 25, shown as "5.0 MB / 20.0 MB (25%)".
                            var percent = (int)(downloadedBytes * 100 / totalBytes);
                            progressVM.Progress.Value = percent;
                            var mbDownloaded = downloadedBytes / 1048576.0;
                            var mbTotal = totalBytes / 1048576.0;
                            progressVM.Status.Value = $"{mbDownloaded:F1} MB / {mbTotal:F1} MB ({percent}%)";
                        }
                        else
                        {
                            // When the total is unknown (zero or less), only the downloaded amount
                            // is shown and the bar keeps its last value.
                            var mbDownloaded = downloadedBytes / 1048576.0;
                            progressVM.Status.Value = $"{mbDownloaded:F1} MB ダウンロード中...";
                        }
                    });
                    break;
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                    Logger.Info("スタンドアロンアプリ同期に失敗しました。リトライします。");
                    // Progress and status are cleared before the error dialog, so a retry starts
                    // from an empty display.
                    progressVM.Progress.Value = 0;
                    progressVM.Status.Value = "";
                    CommunicationError(ex);
                }
            }
        }
    }
}
