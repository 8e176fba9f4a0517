using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;
using DalnoDex.Core.Models.StandaloneApp;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Http;

namespace DalnoDex.Core.Services.Application
{
    /// <summary>
    /// スタンドアロンアプリを 1 件ダウンロードし、ZIP ハッシュ・manifest 署名・ファイルハッシュを
    /// 検証してからバージョンフォルダへ配置する
    /// </summary>
    public class StandaloneAppDownloadService
    {
        private readonly StandaloneAppPathService _pathService;
        private readonly Func<string, StandaloneAppManifestValidator> _validatorFactory;

        public StandaloneAppDownloadService(StandaloneAppPathService pathService, Func<string, StandaloneAppManifestValidator> validatorFactory)
        {
            _pathService = pathService;
            _validatorFactory = validatorFactory;
        }

        /// <summary>
        /// ダウンロード・検証・配置を行う。失敗時は例外を投げ、作業フォルダは残さない
        /// </summary>
        /// <param name="definition">アプリ定義</param>
        /// <param name="progress">(総バイト数, ダウンロード済みバイト数)。総バイト数が不明なら 0</param>
        public async Task<StandaloneAppManifest> DownloadAsync(StandaloneAppDefinition definition, Action<long, long> progress)
        {
            // 鍵が未知ならダウンロード前に中止する
            var validator = _validatorFactory(definition.KeyId);
            var versionFolder = _pathService.GetAppVersionFolder(definition.AppName, definition.Version);
            var tempFolder = _pathService.GetTempDownloadFolder(definition.AppName, definition.Version);
            // The zip sits beside the temp folder, not inside it, so extraction never includes its
            // own archive.
            var zipPath = tempFolder + ".zip";
            Directory.CreateDirectory(Path.GetDirectoryName(zipPath));

            try
            {
                Logger.Info($"スタンドアロンアプリをダウンロード: {definition.AppName} v{definition.Version} {definition.DownloadUrl}");
                // ResponseHeadersRead streams the body to disk instead of buffering the whole
                // archive in memory.
                using (var response = await HttpClientService.DownloadInstance.GetAsync(definition.DownloadUrl, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();
                    // With no Content-Length the total is reported as 0, which the progress
                    // contract defines as unknown.
                    var totalBytes = response.Content.Headers.ContentLength ?? 0;
                    using (var httpStream = await response.Content.ReadAsStreamAsync())
                    using (var fileStream = File.Create(zipPath))
                    {
                        // The 81920-byte buffer matches Stream.CopyTo's default and gives one
                        // progress call per chunk read.
                        var buffer = new byte[81920];
                        long downloadedBytes = 0;
                        int read;
                        while ((read = await httpStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await fileStream.WriteAsync(buffer, 0, read);
                            downloadedBytes += read;
                            progress?.Invoke(totalBytes, downloadedBytes);
                        }
                    }
                }

                // The archive hash is checked before extraction, so a mismatched archive is never
                // unpacked.
                var zipHash = StandaloneAppManifestValidator.ComputeSha256(zipPath);
                if (!string.Equals(zipHash, definition.ZipSha256, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException($"ZIP ハッシュ不一致: {definition.AppName} v{definition.Version} expected={definition.ZipSha256} actual={zipHash}");
                }

                ZipFile.ExtractToDirectory(zipPath, tempFolder);
                // true makes the signature mandatory. The manifest must also match the requested
                // name and version exactly (ordinal), or a validly signed package for another app
                // or version is refused.
                var manifest = validator.ValidateAll(tempFolder, true);
                if (manifest.AppName != definition.AppName || manifest.Version != definition.Version)
                {
                    throw new InvalidOperationException($"manifest がアプリ定義と一致しません: {manifest.AppName} v{manifest.Version}");
                }

                // manifest のない壊れた配置は置き換える
                if (Directory.Exists(versionFolder))
                {
                    Directory.Delete(versionFolder, true);
                }
                // Directory.Move requires that the destination not exist, hence the delete above.
                Directory.Move(tempFolder, versionFolder);
                Logger.Info($"スタンドアロンアプリを配置: {versionFolder}");
                return manifest;
            }
            finally
            {
                // Runs on success too; after a successful move the temp folder is gone, so only
                // the zip is removed.
                if (File.Exists(zipPath))
                {
                    File.Delete(zipPath);
                }
                if (Directory.Exists(tempFolder))
                {
                    Directory.Delete(tempFolder, true);
                }
            }
        }
    }
}
