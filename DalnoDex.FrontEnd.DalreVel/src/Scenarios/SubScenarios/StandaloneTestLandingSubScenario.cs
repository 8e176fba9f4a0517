/*
 * Shows the landing web page and turns its commands into actions. The constructor prepares a
 * launcher over the synced app list, using the same Apps\test\debug layout and the remote client's
 * base URL and engine name. A runapp command goes to the launcher: success shuts the driver down
 * and failure shows an error dialog. Application, web and command selections are only logged as
 * unsupported. A page load error shows a message and shuts down.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalnoDex.Common.Scenarios;
using DalnoDex.Common.Utils;
using DalnoDex.Common.ViewModels;
using DalnoDex.Core.Clients;
using DalnoDex.Core.Models.StandaloneApp;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Services.Application;
using DalnoDex.FrontEnd.DalreVel.Services;
using DalnoDex.FrontEnd.DalreVel.Settings;
using DalnoDex.Core.Utils;
using Logger = DalnoDex.Core.Utils.Logger;

namespace DalnoDex.FrontEnd.DalreVel.Scenarios.SubScenarios
{
    /// <summary>
    /// スタンドアロンアプリランディングサブシナリオ。
    /// Web ビューのランディングを表示し、runapp で渡された appName・version から
    /// 起動確認済みの localApps 実行ファイルを起動する。
    /// </summary>
    class StandaloneTestLandingSubScenario : ViewModelScenarioBase
    {
        /// <summary>
        /// Created once per sub-scenario and reused for every runapp request.
        /// </summary>
        private readonly StandaloneAppLauncher _launcher;

        public StandaloneTestLandingSubScenario(ViewModelScenarioBase scenario, List<StandaloneAppDefinition> standaloneApps)
            : base(scenario)
        {
            // Uses the same App folder and product name as the scenario's sync step, so the
            // launcher looks for manifests where they were placed.
            var productionEnvironmentService = new WindowsEnvironmentService(
                DalnoDex.FrontEnd.DalreVel.App.LocalAppDir,
                DalnoDex.FrontEnd.DalreVel.App.ProductionAppName);
            var pathService = new StandaloneTestAppPathService(productionEnvironmentService);
            // A null app list becomes an empty one, so every runapp request then fails lookup and
            // shows the error dialog.
            _launcher = new StandaloneAppLauncher(
                pathService,
                standaloneApps ?? new List<StandaloneAppDefinition>(),
                RemoteClient.BaseUrl,
                RemoteClient.EngineName);
        }

        /// <summary>
        /// ランディング画面を表示し、runapp による起動を待つ
        /// </summary>
        public Task ShowLandingAsync()
        {
            // Its task is returned but never completed here; the handlers end the driver with
            // Shutdown instead.
            var taskSource = new TaskCompletionSource<bool>();

            var webViewModel = new WebViewModel(StandaloneTestSettings.LandingUrl);
            webViewModel.RunAppEvent += (appName, version, args) =>
            {
                Logger.Info($"RunApp コマンド受信: appName={appName} version={version} args={args}");
                // Launch handles every failure by returning false, so this handler only has to
                // choose between shutting down and showing the dialog.
                var launched = _launcher.Launch(appName, version, args);
                if (launched)
                {
                    // 起動要求を発行できたらテストドライバーを終了する
                    Shutdown();
                }
                else
                {
                    MessageBoxUtil.Show(
                        "起動できませんでした。担当者にお知らせください。",
                        Properties.TestResources.Common_Error,
                        System.Windows.MessageBoxButton.OK,
                        MessageBoxUtilStatus.Error);
                }
            };
            // These three selection commands are only logged; the user sees no response on screen.
            webViewModel.SelectApplicationEvent += (name, url, engineName) =>
            {
                NotifyUnsupported($"SelectApplication name={name} url={url} engineName={engineName}");
            };
            webViewModel.SelectWebEvent += (url) =>
            {
                NotifyUnsupported($"SelectWeb url={url}");
            };
            webViewModel.SelectCommandEvent += (kill, command, args) =>
            {
                NotifyUnsupported($"SelectCommand kill={kill} command={command} args={args}");
            };
            webViewModel.ErrorEvent += () =>
            {
                MessageBoxUtil.Show(
                    "画面を表示できませんでした。担当者にお知らせください。",
                    Properties.TestResources.Common_Error,
                    System.Windows.MessageBoxButton.OK,
                    MessageBoxUtilStatus.Error);
                // Shuts down after the dialog is closed, since a landing page that fails to load
                // leaves nothing to select.
                Shutdown();
            };

            // The handlers are attached before the view becomes current content.
            CurrentContent = webViewModel;
            return taskSource.Task;
        }

        private static void NotifyUnsupported(string detail)
        {
            // Goes to the log only, tagged so unsupported commands can be found there.
            Logger.Info($"テスト版では未対応のコマンド: {detail}");
        }
    }
}
