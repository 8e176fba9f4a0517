/*
 * Drives the standalone test driver from startup to the landing screen. Run logs the fixed
 * settings, sets the TLS protocols and main window, and shows a startup message. It then registers
 * the machine to get its MAC and IP addresses and builds RemoteClient from the MAC address and
 * base URL. Next it syncs the standalone apps behind a progress screen and hands the result to the
 * landing sub-scenario. The order matters: the sync's list client wraps RemoteClient, and
 * _standaloneApps is only filled by the sync that the sub-scenario then reads.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows;
using DalnoDex.Common.Scenarios;
using DalnoDex.Common.ViewModels;
using DalnoDex.FrontEnd.DalreVel.Services;
using DalnoDex.FrontEnd.DalreVel.Settings;
using DalnoDex.Core.Clients;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.StandaloneApp;
using DalnoDex.Core.Services.Application;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Http;
using Logger = DalnoDex.Core.Utils.Logger;
using DalnoDex.FrontEnd.DalreVel.Scenarios.SubScenarios;

namespace DalnoDex.FrontEnd.DalreVel.Scenarios
{
    /// <summary>
    /// シナリオ
    /// </summary>
    class StandaloneTestScenario : ServerClientableScenarioBase
    {
        /// <summary>
        /// 初期設定シナリオ
        /// </summary>
        /// <param name="environmentService">環境サービス</param>
        public StandaloneTestScenario(IEnvironmentService environmentService, MainWindowViewModel mainWindowViewModel) :
            base(environmentService, mainWindowViewModel)
        {
        }

        /// <summary>
        /// マシン情報
        /// </summary>
        public Machine Machine { get; } = new Machine();

        /// <summary>
        /// ベース URL
        /// </summary>
        public string BaseUrl { get; set; }

        /// <summary>
        /// スタンドアロンアプリ定義
        /// </summary>
        private List<StandaloneAppDefinition> _standaloneApps = null;

        /// <summary>
        /// テストドライバーエンジン
        /// </summary>
        public override async void Run()
        {
            AppUtil.Window = Application.Current.MainWindow;

            // 固定設定値
            BaseUrl = StandaloneTestSettings.BaseUrl;
            DiagnosticUtil.Print();
            // StandaloneListUrl and LandingUrl are built from StandaloneTestSettings.BaseUrl each
            // time they are read, so these log lines show the URLs derived from the current base
            // URL.
            Logger.Info($"BaseUrl={BaseUrl}");
            Logger.Info($"StandaloneListUrl={StandaloneTestSettings.StandaloneListUrl}");
            Logger.Info($"LandingUrl={StandaloneTestSettings.LandingUrl}");

            // 通信プロトコルの決定
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // Mainウィンドウの設定
            MainWindowViewModel.Title.Value = MainTitle;
            MainWindowViewModel.FullScreen(false);

            // ダウンロードのタイムアウト時刻
            HttpClientService.DownloadInstance.Timeout = TimeSpan.FromSeconds(600);

            var messageViewModel = new MessageViewModel();
            // The title text is looked up by property name through T, while the progress screen
            // below reads the same text straight from the property.
            messageViewModel.Title.Value = T(nameof(Properties.TestResources.StartupView_Message_StartupMessage));
            CurrentContent = messageViewModel;

            // 開始
            Logger.Info($"Startup");

            // 自動マスター登録
            var macAddressAndIpAddress = await AutoMasterRegistration();
            // The registration result is a pair: the first item is stored as the MAC address and
            // the second as the IP address. The MAC address then identifies the machine to
            // RemoteCbtClient.
            Machine.MacAddress = macAddressAndIpAddress.Item1;
            Machine.IpAddress = macAddressAndIpAddress.Item2;

            // リモートクライアント
            RemoteClient = new RemoteCbtClient(Machine.MacAddress, BaseUrl, EngineType.Regular, App.ApiEngineName);

            // スタンドアロンアプリの配置・更新
            await SyncStandaloneAppsAsync();

            // スタンドアロンアプリランディングサブシナリオへ移行する
            var landingSubScenario = new StandaloneTestLandingSubScenario(this, _standaloneApps);
            // The sub-scenario never completes the task it returns. The driver leaves this state
            // through Shutdown in the landing event handlers, so this await does not resume.
            await landingSubScenario.ShowLandingAsync();
        }

        /// <summary>
        /// メインタイトル
        /// </summary>
        public string MainTitle
        {
            get
            {
                // Fixed text that Run sets as the main window title.
                return "動作確認";
            }
        }

        /// <summary>
        /// スタンドアロンアプリの配置・更新
        /// </summary>
        private async Task SyncStandaloneAppsAsync()
        {
            // Built from the same App folder and product name as in the landing sub-scenario, so
            // syncing and launching resolve the same Apps\test\debug root.
            var pathService = new StandaloneTestAppPathService(new WindowsEnvironmentService(
                DalnoDex.FrontEnd.DalreVel.App.LocalAppDir,
                DalnoDex.FrontEnd.DalreVel.App.ProductionAppName));
            // The validator factory is passed as a method group, not called, so the download
            // service decides when to create a validator.
            var downloadService = new StandaloneAppDownloadService(
                pathService,
                StandaloneAppManifestValidator.CreateFromEmbeddedKey);
            // Uses RemoteClient, so this method must run after Run has created it.
            var listClient = new StandaloneAppListClient(
                RemoteClient,
                StandaloneTestSettings.StandaloneListUrl);
            var distributionService = new StandaloneAppDistributionService(listClient, pathService, downloadService);

            Logger.Info($"アプリ配置先: {pathService.GetAppsRootFolder()}");
            Logger.Info($"埋め込み済み manifest 署名鍵: {string.Join(", ", StandaloneAppManifestValidator.GetEmbeddedKeyIds())}");

            // 進捗画面を表示する
            var progressViewModel = new ProgressViewModel(false);
            progressViewModel.Message.Value = Properties.TestResources.StartupView_Message_StartupMessage;
            // A maximum of 100 matches the whole-percent values the progress callback writes.
            progressViewModel.Maximum.Value = 100;
            CurrentContent = progressViewModel;

            // Retries with no attempt limit. Each failure shows the communication error dialog,
            // then syncs again from scratch, and only a successful sync leaves the loop.
            while (true)
            {
                try
                {
                    _standaloneApps = await distributionService.SyncAsync(delegate (long totalBytes, long downloadedBytes)
                    {
                        // A total of zero or less means the size is unknown, and skipping it also
                        // avoids dividing by zero below.
                        if (totalBytes <= 0)
                        {
                            return;
                        }

                        // Multiplying before dividing keeps whole-percent precision in long
                        // arithmetic. For example, 50,000,000 of 200,000,000 bytes gives
                        // 5,000,000,000 / 200,000,000 = 25.
                        var percent = (int)(downloadedBytes * 100L / totalBytes);
                        progressViewModel.Progress.Value = percent;
                        progressViewModel.Status.Value = $"{percent}%";
                    });
                    // Reached only when SyncAsync returns, so _standaloneApps always holds a
                    // completed sync result when this method ends.
                    break;
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                    Logger.Info($"スタンドアロンアプリ同期に失敗しました。リトライします。");
                    // プログレスを初期値に戻す
                    progressViewModel.Progress.Value = 0;
                    // Clears the percent text along with the bar, so the next attempt starts from
                    // an empty status.
                    progressViewModel.Status.Value = "";
                    CommunicationError(ex, null, MessageBoxButton.OKCancel);
                }
            }
        }
    }
}
