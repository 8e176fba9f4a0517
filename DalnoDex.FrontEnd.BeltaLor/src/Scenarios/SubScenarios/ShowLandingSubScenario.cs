using System.Collections.Generic;
using System.Threading.Tasks;
using DalnoDex.Common.Scenarios;
using DalnoDex.Common.Utils;
using DalnoDex.Common.ViewModels;
using DalnoDex.Core.Models.StandaloneApp;
using DalnoDex.Core.Services.Application;
using DalnoDex.Core.Utils;
using DalnoDex.FrontEnd.BeltaLor.Services;

namespace DalnoDex.FrontEnd.BeltaLor.Scenarios.SubScenarios
{
    /// <summary>
    /// Shows the landing web page of the current server. The page picks a server (which ends the
    /// landing and leads to the login) or starts a synced standalone app (and this program ends).
    /// </summary>
    public class ShowLandingSubScenario : ViewModelScenarioBase
    {
        private readonly StandaloneAppLauncher _launcher;

        public ShowLandingSubScenario(ViewModelScenarioBase scenario, List<StandaloneAppDefinition> standaloneApps)
            : base(scenario)
        {
            // A null app list becomes an empty one. The base URL and engine name are read once
            // here, so the launcher keeps these values even if RemoteClient changes later.
            _launcher = new StandaloneAppLauncher(
                new StandaloneAppPathService(EnvironmentService),
                standaloneApps ?? new List<StandaloneAppDefinition>(),
                RemoteClient.BaseUrl,
                RemoteClient.EngineName);
        }

        /// <summary>
        /// This is built from RemoteClient.BaseUrl on each read.
        /// </summary>
        public string LandingUrl => RemoteClient.BaseUrl + "/app/landing";

        public Task<LandingItem> ShowLanding()
        {
            var result = new TaskCompletionSource<LandingItem>();

            var webViewModel = new WebViewModel(LandingUrl);
            // Only the first selection completes the task; later ones are ignored.
            webViewModel.SelectApplicationEvent += (name, baseUrl, engineName) =>
            {
                Logger.Info($"SelectApplication name={name} url={baseUrl} engineName={engineName}");
                result.TrySetResult(new LandingItem
                {
                    Url = baseUrl,
                    EngineName = engineName
                });
            };
            webViewModel.RunAppEvent += (appName, version, args) =>
            {
                Logger.Info($"RunApp appName={appName} version={version} args={args}");
                // If the launch fails, the landing page stays open and the task stays pending.
                if (_launcher.Launch(appName, version, args))
                {
                    // The app is handed the path of this program and takes over.
                    Shutdown();
                }
                else
                {
                    MessageBoxUtil.Show(
                        "起動できませんでした。担当者にお知らせください。",
                        Properties.Resources.Common_Error,
                        System.Windows.MessageBoxButton.OK,
                        MessageBoxUtilStatus.Error);
                }
            };
            webViewModel.ErrorEvent += () =>
            {
                // This faults the task, so awaiting ShowLanding throws.
                result.TrySetException(new System.Exception("Landing page error: " + LandingUrl));
            };

            CurrentContent = webViewModel;
            // Only a selection or an error completes this task; running an app never does.
            return result.Task;
        }
    }
}
