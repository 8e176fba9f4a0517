/*
 * WPF entry point of a standalone test client. OnStartup registers resources and takes a
 * machine-wide named mutex so that only one copy runs. base.OnStartup, which raises the Startup
 * event, is called only when that mutex was acquired. Application_Startup sets software rendering,
 * an optional base URL from the command line, the dispatcher, the unhandled-exception handler and
 * the log path, then shows the main window and runs StandaloneTestScenario. OnExit releases and
 * closes the mutex before the base exit.
 */
#nullable enable

using System;
using System.Windows;
using DalnoDex.Common.Utils;
using DalnoDex.Common.ViewModels;
using DalnoDex.Core.Services.Application;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Utils;
using DalnoDex.FrontEnd.DalreVel.Properties;
using DalnoDex.FrontEnd.DalreVel.Scenarios;
using DalnoDex.FrontEnd.DalreVel.Settings;
using DalnoDex.FrontEnd.DalreVel.Views;
using Livet;
using Logger = DalnoDex.Core.Utils.Logger;

namespace DalnoDex.FrontEnd.DalreVel
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// ローカルアプリケーションデータパス
        /// </summary>
        public const string LocalAppDir = "Zenledor";

        /// <summary>
        /// アプリケーション名
        /// </summary>
        public const string AppName = "DalreVel";

        /// <summary>
        /// 本番のアプリケーション名
        /// </summary>
        public const string ProductionAppName = "BeltaLor";

        /// <summary>
        /// API のエンジン名
        /// </summary>
        public const string ApiEngineName = "BeltaLor";

        /// <summary>
        /// Mutex オブジェクト
        /// </summary>
        static System.Threading.Mutex? _mutex = null;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // ソフトウェアレンダリングモードを指定（LL、VDI 環境でのフォントのちらつき対策）
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;

            // 第 1 引数があればサーバーのベース URL とする
            if (e.Args.Length >= 1)
            {
                // With no arguments, StandaloneTestSettings.BaseUrl keeps whatever value it
                // already had.
                StandaloneTestSettings.BaseUrl = e.Args[0];
            }

            // LivetのDispatcherHelperにUI側のDispatcherを渡す
            DispatcherHelper.UIDispatcher = this.Dispatcher;

            // 未処理例外ハンドラを登録する
            var unhandledExceptionHandler = new CbtUnhandledExceptionHandler(
                AppName,
                TestResources.App_UnhandledExceptionMessage,
                TestResources.Common_Error);
            // Registered before the window and scenario are created, so failures while building
            // them are still reported.
            AppDomain.CurrentDomain.UnhandledException += unhandledExceptionHandler.UnhandledException;

            // 環境サービスを作成する
            IEnvironmentService environmentService = new WindowsEnvironmentService(LocalAppDir, AppName);

            // 開始時の環境を出力する
            DiagnosticUtil.Print();

            // ログパスを設定する
            Logger.LogPath = environmentService.GetLogPath(AppName, DateTime.Now);

            // メインウィンドウを作成する
            MainWindow = new MainWindow();
            var mainWindowViewModel = new MainWindowViewModel();
            // The view model is attached before the scenario is created with it, so the scenario
            // drives the window's own view model.
            MainWindow.DataContext = mainWindowViewModel;

            // シナリオを作成する
            var scenario = new StandaloneTestScenario(environmentService, mainWindowViewModel);

            // メインウィンドウを表示する
            MainWindow.Show();

            // シナリオを実行する
            scenario.Run();
        }

        /// <summary>
        /// Resources are loaded first because the duplicate-start message below reads them.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // リソースローダーにアプリケーションのリソースを登録する
            ResourceService.LoadResouces(typeof(TestResources));

            // 常駐名義の名前付きミューテックスを作成
            string mutexName = @"Global" + @"\" + AppName;
            // The name is Global\DalreVel, which is visible across all sessions on the machine and
            // differs from BeltaLor's, so the two can run side by side. Created unowned, so
            // ownership comes only from WaitOne.
            _mutex = new System.Threading.Mutex(false, mutexName);

            // アプリケーションが現在終了処理中でないこと判定して（ユーザーが強制終了した、かつ、
            // ミューテックスが開放されていない場合のチェック）ミューテックスを取得する機能を実装できる
            // （シナリオでは終了処理中に既に常駐中のアプリケーションが終了されてミューテックスが開放されることはないためここでは実装しない）
            bool mutexResult = false;
            try
            {
                // A zero timeout returns at once: true if this process now owns the mutex, false
                // if another copy holds it.
                mutexResult = _mutex.WaitOne(0, false);
            }
            catch (System.Threading.AbandonedMutexException)
            {
                // １つ前のプロセスが予期せぬ条件で共有するミューテックスを解放せずに終了してしまった場合
                mutexResult = true;
            }

            // On failure base.OnStartup is skipped, so the Startup event is never raised. Shutdown
            // still leads to OnExit, with _mutex set but not owned.
            if (!mutexResult)
            {
                MessageBox.Show(TestResources.App_DuplicateStartup);
                // 多重起動した場合
                this.Shutdown();
            }
            else
            {
                base.OnStartup(e);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // 終了時の環境を出力する
            Logger.Info($"終了時処理を実施");

            if (_mutex != null)
            {
                try
                {
                    // ReleaseMutex throws ApplicationException when the calling thread does not
                    // own the mutex, as in a duplicate copy. That exception is swallowed so that
                    // Close still runs.
                    _mutex.ReleaseMutex();
                }
                catch (ApplicationException)
                {
                }
                _mutex.Close();
                // Cleared so that a repeated OnExit call skips the release and close.
                _mutex = null;
            }

            // The base exit runs only after the mutex is freed, so a new copy can acquire it.
            base.OnExit(e);
        }
    }
}
