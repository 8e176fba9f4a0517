/*
 * Central HTTP client for the CBT server. Typed API objects such as Apps, ExamData and
 * Reservations call its methods with a relative path. Every request path first runs the parameters
 * through CreateContent, which stamps in the machine's MAC address and, when set, the engine type
 * and name. Replies are logged, checked for a success status, rejected if empty, then deserialized
 * from JSON. Uploads use a non-tracing shared client. Downloads use a separate shared client and
 * stream into a caller-supplied stream, which these methods dispose.
 */
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Http;
using DalnoDex.Core.Utils.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace DalnoDex.Core.Clients
{
    public class RemoteCbtClient
    {
        /// <summary>
        /// ローカルマシンのMACアドレス
        /// </summary>
        public string MacAddress { get; }

        /// <summary>
        /// CBTサーバーのBaseURI
        /// </summary>
        public string BaseUrl { get; }

        /// <summary>
        /// Left at its default value, the engine type is not sent at all (see CreateContent).
        /// </summary>
        public EngineType EngineType { get; }

        public string EngineName { get; }

        /// <summary>
        /// An engine type of Unknown and a null engine name are the defaults. With them, only
        /// mac_address is added to requests.
        /// </summary>
        public RemoteCbtClient(string macAddress, string baseUrl, EngineType engineType = EngineType.Unknown, string engineName = null)
        {
            MacAddress = macAddress;
            BaseUrl = baseUrl;
            EngineType = engineType;
            EngineName = engineName;
        }

        /// <summary>
        /// ユーザに関連するAPI
        /// </summary>
        public Users Users => new Users(this);

        /// <summary>
        /// Each of these properties builds a new wrapper on every access. The wrappers hold only
        /// this client, so nothing is cached.
        /// </summary>
        public Clients Clients => new Clients(this);

        public TestPrograms TestPrograms => new TestPrograms(this);

        public Apps Apps => new Apps(this);

        public Reservations Reservations(ExaminationListItem item)
        {
            return new Reservations(this, item);
        }

        public ExamData ExamData(ExaminationListItem item, User user)
        {
            return new ExamData(this, item, user);
        }

        public Masters Masters(User user, ExaminationListItem item)
        {
            return new Masters(this, user, item);
        }

        /// <summary>
        /// Object and sequence arguments are both converted to a Dictionary and end in the
        /// Dictionary overload, which does the real work.
        /// </summary>
        public Task<T> PostAsync<T>(string url, object parameters)
        {
            return PostAsync<T>(url, HttpClientHelper.FromObject(parameters));
        }

        public Task<T> PostAsync<T>(string url, IEnumerable<KeyValuePair<string, string>> parameters)
        {
            return PostAsync<T>(url, parameters.ToDictionary(x => x.Key, x => x.Value));
        }

        public async Task<T> PostAsync<T>(string url, Dictionary<string, string> parameters)
        {
            // CreateContent changes the dictionary in place, so the caller's dictionary also gains
            // mac_address and the engine fields.
            CreateContent(parameters);

            var content = new FormUrlEncodedContent(parameters);
            var requestUrl = BaseUrl + url;
            var response = await HttpClientService.Instance.PostAsync(requestUrl, content);
            var responseContent = await response.Content.ReadAsStringAsync();

            // The check compares only the simple type name, so any type named DataResponse has its
            // body hidden from the log.
            if (typeof(T).Name == "DataResponse")
            {
                // DataResponseはログ出力抑止
                Logger.Debug(typeof(T).Name + "= *hidden*");
            }
            else
            {
                Logger.Debug(typeof(T).Name + "=" + responseContent);
            }

            // The body is logged before the status check, so an error reply's text still reaches
            // the debug log before HttpRequestException is thrown.
            response.EnsureSuccessStatusCode();
            // A success status with an empty body is treated as an invalid reply rather than
            // deserialized to a default value.
            if (string.IsNullOrEmpty(responseContent))
            {
                throw new CbtException(CbtExceptionType.InvalidResponse, "response is null");
            }
            return CoreJsonConverter.DeserializeObject<T>(responseContent);
        }

        public Task<T> PostFullUrlAsync<T>(string url, object parameters)
        {
            return PostFullUrlAsync<T>(url, HttpClientHelper.FromObject(parameters));
        }

        /// <summary>
        /// Same flow as PostAsync, except the URL is used as given and BaseUrl is not prefixed.
        /// </summary>
        public async Task<T> PostFullUrlAsync<T>(string url, Dictionary<string, string> parameters)
        {
            CreateContent(parameters);

            var content = new FormUrlEncodedContent(parameters);
            var response = await HttpClientService.Instance.PostAsync(url, content);
            var responseContent = await response.Content.ReadAsStringAsync();

            if (typeof(T).Name == "DataResponse")
            {
                // DataResponseはログ出力抑止
                Logger.Debug(typeof(T).Name + "= *hidden*");
            }
            else
            {
                Logger.Debug(typeof(T).Name + "=" + responseContent);
            }

            response.EnsureSuccessStatusCode();
            if (string.IsNullOrEmpty(responseContent))
            {
                throw new CbtException(CbtExceptionType.InvalidResponse, "response is null");
            }
            return CoreJsonConverter.DeserializeObject<T>(responseContent);
        }

        /// <summary>
        /// Takes a full request URI and sends no parameters, so CreateContent is not applied and no
        /// MAC address or engine fields go out.
        /// </summary>
        public async Task<T> GetAsync<T>(string requestUri)
        {
            var response = await HttpClientService.Instance.GetAsync(requestUri);
            var responseContent = await response.Content.ReadAsStringAsync();

            if (typeof(T).Name == "DataResponse")
            {
                // DataResponseはログ出力抑止
                Logger.Debug(typeof(T).Name + "= *hidden*");
            }
            else
            {
                Logger.Debug(typeof(T).Name + "=" + responseContent);
            }

            response.EnsureSuccessStatusCode();
            if (string.IsNullOrEmpty(responseContent))
            {
                throw new CbtException(CbtExceptionType.InvalidResponse, "response is null");
            }
            return CoreJsonConverter.DeserializeObject<T>(responseContent);
        }

        public Task<T> PostFileAsync<T>(string url, object parameters, Stream stream)
        {
            return PostFileAsync<T>(url, HttpClientHelper.FromObject(parameters), stream);
        }

        public async Task<T> PostFileAsync<T>(string url, Dictionary<string, string> parameters, Stream stream)
        {
            var requestUrl = BaseUrl + url;
            // The current tick count, as text, is used as the multipart boundary.
            var multipartContent = new MultipartFormDataContent(System.Environment.TickCount.ToString());

            // パラメータの設定
            parameters = CreateContent(parameters);
            foreach (var item in parameters)
            {
                multipartContent.Add(new StringContent(item.Value), item.Key);
            }

            // CBTパラメータにfile用strがないので無理やりアサイン&ファイル追加
            var paramFile = parameters["file"];
            // The parameters must contain "file", or the lookup throws KeyNotFoundException. Its
            // value is used as both the part name and the file name, and it is also sent as an
            // ordinary text field by the loop above.
            multipartContent.Add(new StreamContent(stream), paramFile, paramFile);

            // Uses the no-trace shared instance, and unlike PostAsync it logs the body whatever
            // the reply type is.
            var response = await HttpClientService.NoTraceInstance.PostAsync(requestUrl, multipartContent);
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            
            Logger.Debug(typeof(T).Name + "=" + responseContent);
            response.EnsureSuccessStatusCode();
            if (string.IsNullOrEmpty(responseContent))
            {
                throw new CbtException(CbtExceptionType.InvalidResponse, "response is null");
            }
            return CoreJsonConverter.DeserializeObject<T>(responseContent);
        }

        // ダウンロードも共通化
        public Task<string> GetFileAsync(string url, object parameters, Stream fileStream, System.Action<long, long> callback = null)
        {
            return GetFileAsync(url, HttpClientHelper.FromObject(parameters), fileStream, callback);
        }

        /// <summary>
        /// Posts form fields to a path under BaseUrl and streams the reply body into fileStream.
        /// The callback is handed to a CopyToAsync overload with a 4096-byte buffer. The method
        /// takes ownership of fileStream and disposes it, even when copying fails. The returned
        /// name comes from the reply's Content-Disposition header.
        /// </summary>
        public async Task<string> GetFileAsync(string url, Dictionary<string, string> parameters, Stream fileStream, System.Action<long, long> callback = null)
        {
            var requestUrl = BaseUrl + url;
            // パラメータの設定
            CreateContent(parameters);

            var content = new FormUrlEncodedContent(parameters);
            var response = await HttpClientService.DownloadInstance.PostAsync(requestUrl, content);
            Logger.Info(string.Format("タイムアウト設定（{0} 秒）", HttpClientService.DownloadInstance.Timeout.TotalSeconds));
            // The status is checked before the stream is touched, so on an error reply nothing is
            // written and fileStream is not disposed here.
            response.EnsureSuccessStatusCode();

            using (fileStream)
            {
                using (var httpStream = await response.Content.ReadAsStreamAsync())
                {
                    await httpStream.CopyToAsync(fileStream, callback, default(CancellationToken), 4096);
                    await fileStream.FlushAsync();
                    // The name is read inside both using blocks, after the flush, so the file is
                    // fully written before the method returns.
                    return response.Content.Headers.ContentDisposition.FileName;
                }
            }
        }

        /// <summary>
        /// Plain GET of an absolute URL, with no CreateContent fields. It copies and disposes the
        /// stream the same way as GetFileAsync but returns no file name.
        /// </summary>
        public async Task GetFileFullUrlAsync(string url, FileStream fileStream, System.Action<long, long> callback = null)
        {
            var response = await HttpClientService.DownloadInstance.GetAsync(url);
            Logger.Info(string.Format("タイムアウト設定（{0} 秒）", HttpClientService.DownloadInstance.Timeout.TotalSeconds));
            response.EnsureSuccessStatusCode();

            using (fileStream)
            {
                using (var httpStream = await response.Content.ReadAsStreamAsync())
                {
                    await httpStream.CopyToAsync(fileStream, callback, default(CancellationToken), 4096);
                    await fileStream.FlushAsync();
                }
            }
        }

        /// <summary>
        /// Adds mac_address on every call and overwrites any caller value with that key.
        /// engine_type is added only when it is not the enum's default value, as its integer.
        /// engine_name is added only when it is non-empty. The same dictionary is returned, which
        /// PostFileAsync relies on.
        /// </summary>
        protected virtual Dictionary<string, string> CreateContent(Dictionary<string, string> parameters)
        {
            parameters["mac_address"] = MacAddress;
            if (EngineType != default(EngineType))
            {
                parameters["engine_type"] = ((int)EngineType).ToString();
            }
            if (!string.IsNullOrEmpty(EngineName))
            {
                parameters["engine_name"] = EngineName;
            }
            return parameters;
        }
    }
}
