/*
 * Returns the standalone app list from a local JSON file when STANDALONE_APP_LIST_JSON holds a
 * non-empty path, or else from a POST through RemoteCbtClient. The API path checks Status,
 * decrypts when flagged, then deserializes Data. Both paths throw InvalidOperationException when
 * the payload or its Apps is null.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DalnoDex.Core.Models.StandaloneApp;
using DalnoDex.Core.Utils;

namespace DalnoDex.Core.Clients
{
    /// <summary>
    /// スタンドアロンアプリ一覧を取得するクライアント
    /// 環境変数でローカル JSON が指定されていればそれを読み込み、なければ API から取得する
    /// </summary>
    public class StandaloneAppListClient
    {
        private readonly RemoteCbtClient _remote;
        /// <summary>
        /// Null when built with the one-argument constructor; GetListFromApiAsync then posts to the
        /// relative path /app/standalone_list instead of a full URL.
        /// </summary>
        private readonly string _listUrl;

        public StandaloneAppListClient(RemoteCbtClient remote)
        {
            _remote = remote;
        }

        /// <summary>
        /// listUrl: 一覧 API のフル URL（省略時は BaseUrl + /app/standalone_list）
        /// </summary>
        public StandaloneAppListClient(RemoteCbtClient remote, string listUrl) : this(remote)
        {
            _listUrl = listUrl;
        }

        public async Task<StandaloneAppListPayload> GetListAsync()
        {
            // Read on every call, so setting or clearing the variable switches the source without
            // recreating the client.
            var localJsonPath = Environment.GetEnvironmentVariable("STANDALONE_APP_LIST_JSON");
            if (!string.IsNullOrEmpty(localJsonPath))
            {
                Logger.Info($"スタンドアロンアプリリストをローカル JSON から読み込み: {localJsonPath}");
                return ReadLocalJson(localJsonPath);
            }
            return await GetListFromApiAsync();
        }

        private async Task<StandaloneAppListPayload> GetListFromApiAsync()
        {
            Logger.Info($"スタンドアロンアプリリストを API から取得: {_listUrl ?? "/app/standalone_list"}");
            var parameters = new { machine_name = Environment.MachineName };
            var response = _listUrl == null
                ? await _remote.PostAsync<StandaloneAppListResponse>("/app/standalone_list", parameters)
                : await _remote.PostFullUrlAsync<StandaloneAppListResponse>(_listUrl, parameters);

            // Status must be exactly the string "1"; anything else, including null, throws before
            // Data is read.
            if (response.Status != "1")
            {
                throw new InvalidOperationException($"standalone_list API エラー: status={response.Status}");
            }

            // 暗号化されている場合は復号
            if (response.Encrypted == 1)
            {
                // Runs before Data is read below, so any change it makes to the response is seen
                // by the deserialization.
                response.DecryptAndValidate(string.Empty);
            }

            var dataJson = response.Data;
            if (string.IsNullOrEmpty(dataJson))
                throw new InvalidOperationException("standalone_list API: data が空です");

            // Data holding the JSON literal null deserializes to null, which the null-conditional
            // check below rejects.
            var payload = JsonConvert.DeserializeObject<StandaloneAppListPayload>(dataJson);

            if (payload?.Apps == null)
                throw new InvalidOperationException("standalone_list API: apps が空です");

            Logger.Info($"スタンドアロンアプリリスト取得完了: {payload.Apps.Count} 件");
            return payload;
        }

        static StandaloneAppListPayload ReadLocalJson(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("ローカル JSON ファイルが見つかりません", path);

            // Read synchronously even though GetListAsync is async, so the local path finishes
            // without awaiting.
            var itemJson = File.ReadAllText(path, Encoding.UTF8);
            var payload = JsonConvert.DeserializeObject<StandaloneAppListPayload>(itemJson);

            if (payload?.Apps == null)
                throw new InvalidOperationException($"ローカル JSON の apps が空です: {path}");

            Logger.Info($"ローカル JSON から {payload.Apps.Count} 件のアプリ定義を読み込みました");
            return payload;
        }
    }
}
