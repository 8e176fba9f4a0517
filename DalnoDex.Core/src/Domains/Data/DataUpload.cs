/*
 * Uploads each listed user's responses, sounds and logs to a server, one user at a time, and
 * reports progress through reactive counters and events. UploadAsync first sums the work for every
 * user without a success file into UploadCount. For each such user it then hashes the files listed
 * in the user's index, encodes sounds to Ogg, saves the index with the hashes, and uploads the
 * index followed by each response, sound and log in index order. Per-file success markers let a
 * later run skip files already sent, and one server notification follows the last user.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Reactive.Bindings;
using DalnoDex.Core.Services.Administration;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Utils;

namespace DalnoDex.Core.Domains.Data
{
    public class DataUpload
    {
        private readonly IEnvironmentService _environmentService;

        /// <summary>
        /// Identifies this machine when building local index and success paths and when sending the
        /// final notification.
        /// </summary>
        private readonly string _macAddress;

        /// <summary>
        /// Sent to UploadService in place of _macAddress. The short constructor sets it to the same
        /// value.
        /// </summary>
        private readonly string _postParamMacAddress;

        private readonly string _baseUrl;

        /// <summary>
        /// Key used to decrypt encrypted responses before hashing, and passed on to UploadService.
        /// With the short constructor it stays null, so encrypted responses are hashed as stored.
        /// </summary>
        private readonly string _commonKey;

        /// <summary>
        /// Counts finished steps toward UploadCount. Each change raises ProgressEvent through the
        /// subscription set up in the constructors.
        /// </summary>
        public ReactiveProperty<int> UploadedCount { get; }

        /// <summary>
        /// Total steps planned by the first pass of UploadAsync. Each user counts one for the
        /// index, one per response, two per sound (encode and upload) and one per log.
        /// </summary>
        public ReactiveProperty<int> UploadCount { get; }

        /// <summary>
        /// True while UploadAsync runs, and reset to false on both the success path and the error
        /// path.
        /// </summary>
        public ReactiveProperty<bool> IsUploading { get; }

        /// <summary>
        /// Carries no arguments, so handlers read UploadedCount and UploadCount themselves.
        /// </summary>
        public event ProgressDelegate ProgressEvent;

        public event CompleteDelegate CompleteEvent;

        public event ErrorDelegate ErrorEvent;

        public delegate void ProgressDelegate();

        public delegate void CompleteDelegate();

        public delegate void ErrorDelegate(Exception e);

        public DataUpload(IEnvironmentService environmentService, string macAddress, string baseUrl)
        {
            this._environmentService = environmentService;
            this._macAddress = macAddress;
            this._postParamMacAddress = macAddress;
            _baseUrl = baseUrl;
            UploadCount = new ReactiveProperty<int>();
            UploadedCount = new ReactiveProperty<int>();
            UploadedCount.Subscribe(x =>
            {
                ProgressEvent?.Invoke();
            });
            this.IsUploading = new ReactiveProperty<bool>();
        }

        /// <summary>
        /// Lets the posted MAC address differ from the one used in local paths, and supplies the
        /// key for encrypted responses.
        /// </summary>
        public DataUpload(IEnvironmentService environmentService, string macAddress, string baseUrl, string postParamMacAddress, string commonKey = null)
        {
            this._environmentService = environmentService;
            this._macAddress = macAddress;
            this._postParamMacAddress = postParamMacAddress;
            _baseUrl = baseUrl;
            _commonKey = commonKey;
            UploadCount = new ReactiveProperty<int>();
            UploadedCount = new ReactiveProperty<int>();
            UploadedCount.Subscribe(x =>
            {
                ProgressEvent?.Invoke();
            });
            this.IsUploading = new ReactiveProperty<bool>();
        }

        public async Task UploadAsync()
        {
            try
            {
                IsUploading.Value = true;

                // Both counters restart at zero so a repeated run does not add to the previous
                // totals.
                UploadCount.Value = 0;
                UploadedCount.Value = 0;

                // The file must hold a JSON array of user ID strings. A missing or malformed file
                // throws and ends the run through ErrorEvent.
                var jUserList = JArray.Parse(File.ReadAllText(_environmentService.GetUserListPath()));

                // Distinct keeps a repeated user ID from being counted twice. The second loop
                // applies the same filter, so the planned and finished totals match.
                foreach (JToken jt in jUserList.Distinct())
                {
                    string userId = (string)jt;

                    // A user whose success file exists is skipped entirely, in both passes.
                    if (File.Exists(_environmentService.GetUserSuccessPath(userId, _macAddress)))
                    {
                        Logger.Info(userId + " has success file. (1)");
                        continue;
                    }

                    // Example: an index with 2 responses, 1 sound and 3 logs adds 1 + 2 + 2 + 3 =
                    // 8 to UploadCount. An absent section adds 0.
                    var jIndexObject = JObject.Parse(File.ReadAllText(_environmentService.GetUserIndexPath(userId, _macAddress)));
                    UploadCount.Value += 1;
                    UploadCount.Value += jIndexObject["responses"]?.Count() ?? 0;
                    UploadCount.Value += (jIndexObject["sounds"]?.Count() ?? 0) * 2;
                    UploadCount.Value += jIndexObject["logs"]?.Count() ?? 0;
                }
                foreach (JToken jt in jUserList.Distinct())
                {
                    string userId = (string)jt;

                    // SUCCESSファイルがあったらスキップ
                    if (File.Exists(_environmentService.GetUserSuccessPath(userId, _macAddress)))
                    {
                        Logger.Info(userId + " has success file. (2)");
                        continue;
                    }

                    var indexFileTxt = File.ReadAllText(_environmentService.GetUserIndexPath(userId, _macAddress));
                    var indexObject = JObject.Parse(indexFileTxt);

                    if (indexObject["responses"] != null)
                    {
                        Encoding utf8 = Encoding.GetEncoding("utf-8");

                        foreach (JToken jResponse in indexObject["responses"])
                        {
                            string responseFileTxt = FileUtil.ReadAllText(Path.Combine(_environmentService.GetUserFolder(userId), (string)jResponse["file"]));
                            var responseObject = JObject.Parse(responseFileTxt);
                            string dataString;
                            // A response is decrypted only when it is marked with encrypted equal
                            // to 1 and a key was given. Otherwise the raw file text is hashed,
                            // wrapper included.
                            if (responseObject["encrypted"] != null && ((int) responseObject["encrypted"]) == 1 && _commonKey != null)
                            {
                                dataString = AesUtil.Decrypt((string)responseObject["data"], _commonKey);
                            }
                            else
                            {
                                dataString = responseFileTxt;
                            }
                            Byte[] bytes = utf8.GetBytes(dataString);

                            // The hash goes into the in-memory index entry and reaches disk when
                            // the index is saved below. Hashing responses does not advance
                            // UploadedCount.
                            jResponse["hash"] = HashUtil.Sha1Digest(bytes).ToUpper();
                        }
                    }

                    if (indexObject["logs"] != null)
                    {
                        foreach (JToken jLog in indexObject["logs"])
                        {
                            var fileSha1 = new SHA1CryptoServiceProvider();
                            string filePath = Path.Combine(_environmentService.GetUserFolder(userId), (string)jLog["file"]);
                            byte[] sha1Bytes = fileSha1.ComputeHash(File.ReadAllBytes(filePath));
                            // Log hashes cover the raw file bytes, written as uppercase hex
                            // without separators.
                            jLog["hash"] = BitConverter.ToString(sha1Bytes).Replace("-", string.Empty).ToUpper();
                        }
                    }

                    string temporaryOggPath;
                    if (indexObject["sounds"] != null)
                    {
                        foreach (var response in indexObject["sounds"])
                        {
                            var filePath = Path.Combine(_environmentService.GetUserFolder(userId), (string)response["file"]);
                            var oggPath = filePath + ".ogg";

                            // Encoding writes to a .temp file first, so an interrupted encode does
                            // not leave a partial file at the final .ogg path.
                            temporaryOggPath = oggPath + ".temp";

                            // An existing .ogg is reused, so a rerun skips encoding, but the sound
                            // still counts one step below.
                            if (File.Exists(oggPath) == false)
                            {
                                await OggUtil.EncodeAsync(filePath, temporaryOggPath);

                                // Checked again after the await in case the .ogg appeared in the
                                // meantime. File.Replace overwrites an existing target, while
                                // File.Move needs the target to be absent.
                                if (File.Exists(oggPath))
                                {
                                    File.Replace(temporaryOggPath, oggPath, null);
                                }
                                else
                                {
                                    File.Move(temporaryOggPath, oggPath);
                                }
                            }

                            // Removes a leftover temp file, such as one left by an earlier run
                            // that stopped before the move.
                            if (File.Exists(temporaryOggPath)) File.Delete(temporaryOggPath);

                            var fileSha1 = new SHA1CryptoServiceProvider();
                            // The hash covers the encoded .ogg file, not the source recording.
                            byte[] sha1Bytes = fileSha1.ComputeHash(File.ReadAllBytes(oggPath));
                            response["hash"] = BitConverter
                                .ToString(sha1Bytes)
                                .Replace("-", string.Empty).ToUpper();

                            // First of the two steps counted for each sound.
                            UploadedCount.Value++;
                        }
                    }

                    // ハッシュ情報確定記録
                    string hashString = indexObject.ToString();
                    string indexPath = _environmentService.GetUserIndexPath(userId, _macAddress);
                    // The index is saved with all its hashes before any upload, so the uploaded
                    // index carries them.
                    FileUtil.WriteAllText(indexPath, hashString);

                    // インデックスファイルをアップロードする前にプログレスバーを更新
                    UploadedCount.Value++;

                    // インデックスファイルをアップロード
                    var upload = new UploadService(
                        _baseUrl,
                        _postParamMacAddress,
                        _environmentService.GetUserFolder(userId),
                        userId, _commonKey);
                    // The index is uploaded before any of its files. An exception here stops the
                    // whole run, and no per-file markers are written for this user.
                    await upload.UploadIndexAsync(Path.GetFileName(indexPath));

                    Logger.Info("Upload Response");
                    // レスポンスの順番にアップロード
                    if (indexObject["responses"] != null)
                    {
                        foreach (var response in indexObject["responses"])
                        {
                            var fileName = (string)response["file"];
                            string userFilePath = _environmentService.GetUserFilePath(userId, fileName);
                            // A '-success' marker next to a file means it was sent in an earlier
                            // run. Skipped files still advance UploadedCount so progress reaches
                            // UploadCount.
                            if (HasSuccess(userFilePath) == false)
                            {
                                await upload.UploadResponseAsync(fileName);
                                // The marker is written only after the upload finishes without
                                // throwing, so a failed upload is retried on the next run.
                                CreateSuccess(userFilePath);
                            }
                            else
                            {
                                Logger.Info(userFilePath + " has success file. skip.");
                            }
                            UploadedCount.Value++;
                        }
                    }
                    Logger.Info("Upload Sound");
                    // 音声の順番にアップロード
                    if (indexObject["sounds"] != null)
                    {
                        foreach (JToken jSound in indexObject["sounds"])
                        {
                            var fileName = (string)jSound["file"];
                            string userFilePath = _environmentService.GetUserFilePath(userId, fileName);

                            if (HasSuccess(userFilePath) == false)
                            {
                                await upload.UploadSoundAsync(fileName);
                                CreateSuccess(userFilePath);
                            }
                            else
                            {
                                Logger.Info(userFilePath + " has success file. skip.");
                            }
                            UploadedCount.Value++;
                        }
                    }
                    Logger.Info("Upload Log");
                    // ログの順番にアップロード
                    if (indexObject["logs"] != null)
                    {
                        foreach (JToken jLog in indexObject["logs"])
                        {
                            var fileName = (string)jLog["file"];

                            var userFilePath = _environmentService.GetUserFilePath(userId, fileName);
                            if (HasSuccess(userFilePath) == false)
                            {
                                await upload.UploadLogAsync(fileName);
                                CreateSuccess(userFilePath);
                            }
                            else
                            {
                                Logger.Info(userFilePath + " has success file. skip.");
                            }
                            UploadedCount.Value++;
                        }
                    }
                }

                // Runs once after all users, even when every user was skipped.
                var clientNotification = new ClientNotificationService(_baseUrl, _macAddress);
                await clientNotification.NotifyUploadAsync();

                // IsUploading is cleared before CompleteEvent, so handlers see the finished state.
                IsUploading.Value = false;
                CompleteEvent?.Invoke();
            }
            catch (Exception e)
            {
                // Any exception from reading, hashing, encoding or uploading ends up here.
                // ErrorEvent fires before IsUploading is cleared, and the remaining users are not
                // attempted.
                ErrorEvent?.Invoke(e);
                IsUploading.Value = false;
            }
        }

        public void Upload()
        {
            // Starts UploadAsync on the thread pool without waiting for it. Failures surface only
            // through ErrorEvent, because UploadAsync catches them.
            Task.Run(UploadAsync);
        }


        private bool HasSuccess(string path)
        {
            // The marker path is the file path with '-success' appended.
            return File.Exists(path + "-success");
        }

        private void CreateSuccess(string path)
        {
            // Creates an empty marker file. Only its existence matters to HasSuccess.
            File.Create(path + "-success");
        }
    }
}
