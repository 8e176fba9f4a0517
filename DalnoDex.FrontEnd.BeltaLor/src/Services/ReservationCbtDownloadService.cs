/*
 * Downloads files from the CBT data server when authentication uses a reservation ID, extending
 * the base download service by adding that ID to each file request. Each file is requested with a
 * form POST to the base class's Uri. The response body is streamed into a file under LocalDir only
 * after the resolved target path is confirmed to lie inside that directory. Base URL, MAC address,
 * endpoint and common key go straight to the base class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using DalnoDex.Core.Services.Administration;
using DalnoDex.Core.Utils.Http;

namespace DalnoDex.FrontEnd.BeltaLor.Services
{
    /// <summary>
    /// CBT認証（予約ID）時にCBTデータサーバからダウンロードするサービス
    /// </summary>
    class ReservationCbtDownloadService : NewDownloadService
    {
        /// <summary>
        /// Set once in the constructor and sent as reservation_id with every file request.
        /// </summary>
        private readonly string _reservationId;

        public ReservationCbtDownloadService(string baseUrl, string localDir, string macAddress, string reservationId, string endpoint = null, string commonKey = null)
            : base(baseUrl, localDir, macAddress, endpoint, commonKey)
        {
            _reservationId = reservationId;
        }

        /// <summary>
        /// 指定したファイルをダウンロード 
        /// 予約IDをPOSTに含める
        /// </summary>
        public override async Task DownloadFileAsync(string path)
        {
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "type", "file" },
                { "mac_address", _macAddress },
                { "filename", path },
                { "reservation_id", _reservationId },
            });

            var response = await HttpClientService.Instance.PostAsync(Uri, content);
            response.EnsureSuccessStatusCode();

            // The same relative name that was sent to the server decides where the file is written
            // locally.
            var filePath = Path.Combine(LocalDir, path);
            // This check runs before File.Create, so a name such as "../x" throws instead of
            // creating a file outside LocalDir.
            if (!IsInsideLocalDir(filePath))
            {
                throw new ArgumentException("ダウンロード先がローカルディレクトリ外です: " + path, nameof(path));
            }
            using (var fileStream = File.Create(filePath))
            using (var httpStream = await response.Content.ReadAsStreamAsync())
            {
                await httpStream.CopyToAsync(fileStream);
                await fileStream.FlushAsync();
            }
        }

        /// <summary>
        /// Both paths are resolved to absolute form, and the target must start with the base
        /// directory plus a trailing separator. The separator stops "C:\data2\f" from matching base
        /// "C:\data". An empty LocalDir resolves to the current directory, and letter case is
        /// ignored.
        /// </summary>
        private bool IsInsideLocalDir(string filePath)
        {
            var baseDir = Path.GetFullPath(string.IsNullOrEmpty(LocalDir) ? "." : LocalDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(filePath);
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }
    }
}
