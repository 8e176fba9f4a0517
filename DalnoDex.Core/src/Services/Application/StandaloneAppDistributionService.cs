using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalnoDex.Core.Clients;
using DalnoDex.Core.Models.StandaloneApp;
using DalnoDex.Core.Utils;

namespace DalnoDex.Core.Services.Application
{
    /// <summary>
    /// スタンドアロンアプリ一覧を取得し、未配置・不一致のアプリだけをダウンロードして配置する
    /// </summary>
    public class StandaloneAppDistributionService
    {
        private readonly StandaloneAppListClient _listClient;
        private readonly StandaloneAppPathService _pathService;
        private readonly StandaloneAppDownloadService _downloadService;

        public StandaloneAppDistributionService(StandaloneAppListClient listClient, StandaloneAppPathService pathService, StandaloneAppDownloadService downloadService)
        {
            _listClient = listClient;
            _pathService = pathService;
            _downloadService = downloadService;
        }

        /// <summary>
        /// 同期し、一覧のアプリ定義を返す
        /// </summary>
        /// <param name="progress">ダウンロード中のアプリの (総バイト数, ダウンロード済みバイト数)。総バイト数が不明なら 0</param>
        public async Task<List<StandaloneAppDefinition>> SyncAsync(Action<long, long> progress)
        {
            // Apps are handled one at a time. The first download that throws stops the loop, so
            // later apps are left as they were.
            var payload = await _listClient.GetListAsync();
            foreach (var app in payload.Apps)
            {
                var state = _pathService.GetInstallState(app);
                Logger.Info($"スタンドアロンアプリ {app.AppName} v{app.Version}: {state}");
                if (state != StandaloneAppInstallState.UpToDate)
                {
                    await _downloadService.DownloadAsync(app, progress);
                }
            }
            // Returns every listed app, including those already up to date and skipped above.
            return payload.Apps;
        }
    }
}
