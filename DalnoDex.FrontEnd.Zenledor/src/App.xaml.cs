/*
 * Runs the app as a single instance and connects its services. OnStartup loads resources, clears
 * the tablet screen and tries to take a global named mutex; if another process holds it, it shows
 * a message and shuts down before base.OnStartup runs. Application_Startup sets up exception
 * reporting, the environment service and the log path, then builds the main window and its view
 * model, shows the window, forwards log messages to the view model and runs the scenario. OnExit
 * reads the static _hasHandle flag set at startup, so a rejected second instance skips all
 * cleanup.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using Livet;
using DalnoDex.Common.Scenarios;
using DalnoDex.Common.Services;
using DalnoDex.Common.Utils;
using DalnoDex.Common.VerticalTypeset.Utils;
using DalnoDex.Core.Services.Application;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Utils;
using DalnoDex.FrontEnd.Zenledor.Properties;
using DalnoDex.FrontEnd.Zenledor.Scenarios;
using DalnoDex.FrontEnd.Zenledor.ViewModels;
using DalnoDex.FrontEnd.Zenledor.Views;


namespace DalnoDex.FrontEnd.Zenledor
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {

        // アプリケーションの名前を指定するための定数
        // フォルダ指定したい場合は \\で記述する
        public const string AppName = "Zenledor";

        // 多重起動防止用Mutex
        private static Mutex _mutex = null;

        // Mutex の所有権を取得できたか
        private static bool _hasHandle = false;



        // メインウインドウの表示時に実行する処理
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Assigned first so that anything below that relies on Livet's DispatcherHelper can
            // already reach the UI thread.
            DispatcherHelper.UIDispatcher = Dispatcher;

            //-----------------------------------------------------------------------------------------
            // 未処理例外の補足設定
            //-----------------------------------------------------------------------------------------
            CbtUnhandledExceptionHandler unhandledExceptionHandler =
                new CbtUnhandledExceptionHandler(AppName, DalnoDex.FrontEnd.Zenledor.Properties.Resources.App_UnhandledExceptionMessage, DalnoDex.FrontEnd.Zenledor.Properties.Resources.Common_Error);

            // Registered on the whole AppDomain, so exceptions from any thread are caught, not
            // only those raised on the dispatcher.
            AppDomain.CurrentDomain.UnhandledException += unhandledExceptionHandler.UnhandledException;


            //-----------------------------------------------------------------------------------------
            // 環境依存情報初期化
            //-----------------------------------------------------------------------------------------
            IEnvironmentService environment = new WindowsEnvironmentService(AppName, AppName);
            // The same environment instance goes to VideoService and, below, to the scenario, so
            // both see the same paths and settings.
            VideoService.Current.EnvironmentService = environment;


            // ログの設定
            Logger.LogPath = environment.GetLogPath(AppName, DateTime.Now);


            //-----------------------------------------------------------------------------------------
            // メインウィンドウ表示
            //-----------------------------------------------------------------------------------------

            // インスタンスを生成
            MainWindow window = new MainWindow();

            // The window must declare an element named MainWindowViewModel of this exact type;
            // otherwise the cast gives null and setting the title throws.
            ZenledorMainWindowViewModel mainWindowViewModel = window.FindName("MainWindowViewModel") as ZenledorMainWindowViewModel;
            // Reads the file version resource of the running executable, not its assembly version.
            string AssemblyVersion = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
            mainWindowViewModel.Title.Value = "ZENLEDOR CBT（" + AssemblyVersion + "）";


            // シナリオを生成
            IScenario scenario = new ZenledorScenario(mainWindowViewModel, environment);


            // ウィンドウを表示
            window.Show();


            // ログ出力
            Logger.LogEvent += (message) =>
            {
                if (mainWindowViewModel != null)
                {
                    mainWindowViewModel.Logging(message);
                }
            };


            // Run comes last, so the window is already visible and log forwarding is attached
            // before the scenario produces any messages.
            scenario.Run();

        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // リソースの生成
            ResourceService.LoadResouces(typeof(Resources));


            // 画面クリア
            TabletManager.ClearScreen();


            //-----------------------------------------------------------------------------------------
            // Windows標準アプリケーションの多重起動防止
            //-----------------------------------------------------------------------------------------

            // Mutex の名前決定
            string mutexName = "Global\\Zenledor";

            // Mutex 作成
            _mutex = new Mutex(false, mutexName);

            // mutex の所有権を要求
            bool hasHandle = false;

            try
            {
                // A zero timeout returns at once: true only if this process now owns the mutex.
                hasHandle = _mutex.WaitOne(0, false);
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex means its previous owner exited without releasing it;
                // ownership still passes to this thread, so it counts as acquired.
                hasHandle = true;
            }

            // Kept in a static field because OnExit must know whether this instance owns the
            // mutex.
            _hasHandle = hasHandle;

            // 多重起動ならば処理終了
            if (hasHandle == false)
            {
                System.Windows.MessageBox.Show(DalnoDex.FrontEnd.Zenledor.Properties.Resources.App_DuplicateStartup);
                // Shutdown leads to OnExit, which sees _hasHandle as false and leaves the running
                // instance's proxy, screen and mutex alone.
                Shutdown();
                return;
            }

            // base.OnStartup raises the Startup event, so Startup handlers run only once the
            // single-instance check has passed.
            base.OnStartup(e);
        }



        // メインウインドウの終了時に実行する処理
        protected override void OnExit(ExitEventArgs e)
        {
            // 多重起動で終了する場合は起動中のアプリケーションに影響を与えない
            if (!_hasHandle)
            {
                base.OnExit(e);
                return;
            }

            // プロキシ設定解除
            ProxyUtil.DisableProxy();

            // 終了時イベント実行
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Waiting on the operation makes the screen clear finish before the watcher stops
                // and the mutex is released.
                TabletManager.ClearScreen();
            })).Wait();


            // watcherを停止
            AppManager.Current.StopWatcher();


            // Mutex 開放、クローズ
            _mutex.ReleaseMutex();
            // ReleaseMutex must run on the owning thread, which is the UI thread that acquired it
            // in OnStartup; releasing it lets a new instance start.
            _mutex.Close();


            base.OnExit(e);
        }
    }
}
