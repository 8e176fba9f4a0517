/*
 * Moves the standalone app root to the Apps\test\debug folder inside the product folder that the
 * environment service reports. All other path rules come unchanged from StandaloneAppPathService.
 */
using System.IO;
using DalnoDex.Core.Services.Application;
using DalnoDex.Core.Services.Environment;

namespace DalnoDex.FrontEnd.DalreVel.Services
{
    /// <summary>
    /// ZENLEDOR 運用中アプリ側の可変参照先。
    /// 配置先は ZENLEDOR 運用中サイト本番機の Apps\test\debug\ 配下にする。
    /// </summary>
    public class StandaloneTestAppPathService : StandaloneAppPathService
    {
        private const string AppsFolderName = "Apps";
        private const string TestStageFolderName = "test";

        private readonly IEnvironmentService _productionEnvironmentService;

        public StandaloneTestAppPathService(IEnvironmentService productionEnvironmentService)
            : base(productionEnvironmentService)
        {
            _productionEnvironmentService = productionEnvironmentService;
        }

        public override string GetAppsRootFolder()
        {
            // The environment service is asked for the product folder on each call, so the root
            // follows whatever that service reports at the time.
            return Path.Combine(_productionEnvironmentService.GetProductFolder(), AppsFolderName, TestStageFolderName, "debug");
        }
    }
}
