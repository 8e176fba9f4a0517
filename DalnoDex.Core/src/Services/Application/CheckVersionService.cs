using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using DalnoDex.Core.Clients;
using DalnoDex.Core.Utils;

namespace DalnoDex.Core.Services.Application
{
    /// <summary>
    /// アプリケーションのバージョン確認と更新 (/app/check_version through Apps.CheckVersionAsync)
    /// </summary>
    public class CheckVersionService
    {
        /// <summary>
        /// Null when there is no entry assembly, such as under some test hosts; the server then
        /// receives a null version.
        /// </summary>
        public static string AppVersion = Assembly.GetEntryAssembly()?.GetName().Version?.ToString();

        private readonly string _baseUrl;
        private readonly string _productName;
        private CheckVersionResponse _response;

        public CheckVersionService(string baseUrl, string productName)
        {
            _baseUrl = baseUrl;
            _productName = productName;
        }

        /// <summary>
        /// The server offers an update by returning its (encrypted) download URL.
        /// </summary>
        public async Task<bool> HasNeedUpdateAsync()
        {
            // Must run before DownloadUpdate, which reads the _response stored here.
            _response = await new RemoteCbtClient(null, _baseUrl).Apps.CheckVersionAsync(new
            {
                product_name = _productName,
                version = AppVersion,
                machine_name = System.Environment.MachineName,
            });
            _response.EnsureSuccessStatusCode();
            Logger.Info($"LocalVersion={AppVersion}, RemoteVersion={_response.Version}");
            // The decision rests on the URL alone; the versions are only logged, never compared.
            return !string.IsNullOrEmpty(_response.Url);
        }

        /// <summary>
        /// Downloads the offered installer, starts it and ends this application.
        /// </summary>
        public void DownloadUpdate()
        {
            var url = AesUtil.Decrypt(_response.Url, "YOUR_UPDATE_URL_KEY");
            // Quotes are stripped and GetFileName drops any directory part, so the file always
            // lands directly in the temp folder. For example, "\"setup.exe\"" becomes setup.exe
            // and a missing name becomes update.exe.
            var fileName = Path.GetFileName((_response.Filename ?? "update.exe").Replace("\"", ""));
            var path = Path.Combine(Path.GetTempPath(), fileName);
            using (var client = new ExtWebClient())
            {
                client.DownloadFile(url, path);
            }
            Logger.Info("DownloadUpdate=" + path);
            // The installer is started before shutdown so it outlives this process.
            // UseShellExecute lets the shell launch the file, including any elevation prompt.
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            AppUtil.Shutdown();
        }
    }
}
