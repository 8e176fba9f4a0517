/*
 * Starts and shuts down the desktop client, allowing only one running instance. OnStartup loads
 * localized resources and tries to take a machine-wide named mutex. If another process holds it, a
 * message is shown, the mutex field is set to null and the app shuts down. Otherwise
 * base.OnStartup raises the WPF Startup event, where Application_Startup sets up rendering, error
 * handling, logging and settings, shows the main window and runs the screen-flow scenario. OnExit
 * treats a null mutex as a rejected duplicate start; a running instance releases the mutex, undoes
 * its system changes and may relaunch itself with the same arguments.
 */
using System;
using System.IO;
using Livet;
using System.Windows;
using System.Windows.Media;
using DalnoDex.Common;
using DalnoDex.Core.Models;
using DalnoDex.Core.Services.Application;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Utils;
using DalnoDex.FrontEnd.BeltaLor.Scenarios;
using DalnoDex.FrontEnd.BeltaLor.Views;
using DalnoDex.Common.Utils;
using DalnoDex.Common.ViewModels;
using DalnoDex.FrontEnd.BeltaLor.Properties;
using DalnoDex.Common.Services;

namespace DalnoDex.FrontEnd.BeltaLor
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : System.Windows.Application
    {
        // ローカルフォルダのディレクトリ名
        public const string LocalAppDir = "Zenledor";

        public const string AppName = "BeltaLor";

        private static System.Threading.Mutex _mutex;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            AppUtil.DisableGameBar();
            // The game bar is disabled on start, and this handler restores it whenever the
            // application exits.
            this.Exit += (o, args) => { AppUtil.RestoreGameBar(); };
            // .NET 3.5時点でもハードウェアレンダリングモードが選択されれば不安定になる場合があるので、ソフトウェアレンダリングモードに切り替えている
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;

            // Livetの初期化
            DispatcherHelper.UIDispatcher = Dispatcher;
            // Unhandled exceptions on any thread of the AppDomain go to this handler, which is
            // given the app name and localized message texts.
            CbtUnhandledExceptionHandler handler = new CbtUnhandledExceptionHandler(AppName, BeltaLor.Properties.Resources.App_UnhandledExceptionMessage, BeltaLor.Properties.Resources.Common_Error);
            AppDomain.CurrentDomain.UnhandledException += handler.UnhandledException;

            // Log, settings and temp paths are all derived from this service, which is built from
            // the local folder name and the app name.
            IEnvironmentService environmentService = new WindowsEnvironmentService(LocalAppDir, AppName);

            VideoService.Current.EnvironmentService = environmentService;

            Logger.LogPath = Logger.LogPath = environmentService.GetLogPath(AppName, DateTime.Now);

            if (e.Args.Length >= 1)
            {
                // The first command-line argument overrides the default base URL.
                ClientSettings.DefaultBaseUrl = e.Args[0];
            }

            // The engine name is read from the second argument only when at least three arguments
            // are given, so a launch with exactly two arguments keeps the default engine name.
            if (e.Args.Length >= 3)
            {
                ClientSettings.DefaultEngineName = e.Args[1];
            }

            // The path must be set before Load so that Load reads the settings file from this
            // service's location.
            ClientSettings.FilePath = environmentService.GetClientSettingPath();
            ClientSettings.Load();

            ClearMediaTempDir();

            MainWindow = new MainWindow();
            var mainWindowViewModel = new MainWindowViewModel();
            MainWindow.DataContext = mainWindowViewModel;

            // CBT画面遷移のシナリオ開始
            BeltaLorScenario scenario = new BeltaLorScenario(environmentService, mainWindowViewModel);
            // The window is shown before the scenario runs, so the scenario drives a visible
            // window.
            MainWindow.Show();
            scenario.Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            ResourceService.LoadResouces(typeof(Resources));

            // The "Global\" prefix makes the mutex visible across all Windows sessions, not only
            // the current one.
            string mutexName = "Global\\BeltaLor";
            App._mutex = new System.Threading.Mutex(false, mutexName);

            bool hasHandle = false;
            try
            {
                // 多重起動チェック
                hasHandle = _mutex.WaitOne(0, false);
            }
            catch (System.Threading.AbandonedMutexException abandonedException)
            {
                // The previous owner ended without releasing the mutex, and ownership passes to
                // this thread, so startup continues.
                hasHandle = true;
            }
            if (hasHandle == false)
            {
                MessageBox.Show(BeltaLor.Properties.Resources.App_DuplicateStartup);
                App._mutex.Close();
                // Setting null tells OnExit that this process never owned the mutex, so it skips
                // release and cleanup.
                App._mutex = null;
                Shutdown();
                return;
            }

            // Startup handlers run only from here, so a rejected duplicate never reaches
            // Application_Startup.
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (App._mutex == null)
            {
                base.OnExit(e);
                return;
            }
            Logger.Info("終了時処理を実施");
            // The mutex is released before it is closed, so a later instance can acquire it.
            App._mutex.ReleaseMutex();
            App._mutex.Close();
            
            AppUtil.ShowTaskBar();
            AppManager.Current.StopWatcher();
            ProxyUtil.DisableProxy();

            ClearMediaTempDir();

            base.OnExit(e);

            if (AppUtil.RestartOnExit)
            {
                // The slice [1..] drops element 0, the executable path, and passes the remaining
                // original arguments to the new process.
                System.Diagnostics.Process.Start(System.Environment.ProcessPath, System.Environment.GetCommandLineArgs()[1..]);
            }
        }

        // 動画等、一時ファイル格納場所をクリアする
        private void ClearMediaTempDir()
        {
            IEnvironmentService environmentService = new WindowsEnvironmentService(LocalAppDir, AppName);
            var mediaTempDir = environmentService.GetOsTempFolder();

            try
            {
                if (Directory.Exists(mediaTempDir))
                {
                    Directory.Delete(mediaTempDir, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }
    }
}
