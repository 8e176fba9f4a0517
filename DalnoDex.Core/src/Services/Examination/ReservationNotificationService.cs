/*
 * Reports exam start, progress and finish for one reservation by uploading the stored response
 * file as a multipart POST, either to the base server's /reservation/notification or to the master
 * server's /master/notification. Each public method picks a type string and a target, the async
 * versions run the same work on the thread pool, and every call funnels into NotifyCore.
 * NotifyCore holds a per-instance lock, so uploads from one instance never overlap. Master uploads
 * add an auth_code derived from the login ID, reservation ID and file hash, and any reply whose
 * status is not 1 raises StatusInvalidException.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DalnoDex.Core.Models;
using DalnoDex.Core.Utils;

namespace DalnoDex.Core.Services.Examination
{
    public class ReservationNotificationService : IReservationNotificationService
    {
        private readonly string _baseUrl;
        private readonly User _user;
        private readonly string _macAddress;
        private readonly string _reservationId;
        /// <summary>
        /// Key for decrypting response files stored with encrypted set to 1; when it is null, such
        /// files are uploaded as their raw stored text.
        /// </summary>
        private readonly string _commonKey;
        /// <summary>
        /// Master server base URL; when it is null, every Master* call logs an error and throws
        /// ArgumentNullException.
        /// </summary>
        private readonly string _masterUrl;

        /// <summary>
        /// Lock object shared by all calls to NotifyCore on this instance, serialising concurrent
        /// start, progress and finish uploads.
        /// </summary>
        private readonly object _mutex = new object();
        
        public ReservationNotificationService(
            string baseUrl, 
            User user, 
            string macAddress, 
            string reservationId,
            string commonKey = null, 
            string masterUrl = null)
        {
            _baseUrl = baseUrl;
            _user = user;
            _macAddress = macAddress;
            _reservationId = reservationId;
            _commonKey = commonKey;
            _masterUrl = masterUrl;
        }

        /// <summary>
        /// 受検開始通知を、通常APIに通知する
        /// </summary>
        public void NotifyStart(string responsePath)
        {
            NotifyPrimary("start", responsePath);
        }

        /// <summary>
        /// 受検開始通知を、通常APIに通知する
        /// </summary>
        public async Task NotifyStartAsync(string responsePath)
        {
            // Runs the blocking upload on a thread pool thread; exceptions from NotifyCore surface
            // when the returned task is awaited.
            await Task.Run(() => NotifyStart(responsePath));
        }

        /// <summary>
        /// 受検開始通知を、中央APIに通知する
        /// </summary>
        public void MasterNotifyStart(string responsePath)
        {
            NotifyMaster("start", responsePath);
        }

        /// <summary>
        /// 受検開始通知を、中央APIに通知する
        /// </summary>
        public async Task MasterNotifyStartAsync(string responsePath)
        {
            await Task.Run(() => NotifyMaster("start", responsePath));
        }

        /// <summary>
        /// 受検完了通知を、通常APIに通知する
        /// </summary>
        public void NotifyFinish(string responsePath)
        {
            NotifyPrimary("finish", responsePath);
        }

        /// <summary>
        /// 受検完了通知を、通常APIに通知する
        /// </summary>
        public async Task NotifyFinishAsync(string responsePath)
        {
            await Task.Run(() => NotifyFinish(responsePath));
        }

        /// <summary>
        /// 受検完了通知を、中央APIに通知する
        /// </summary>
        public void MasterNotifyFinish(string responsePath)
        {
            NotifyMaster("finish", responsePath);
        }

        /// <summary>
        /// 受検完了通知を、中央APIに通知する
        /// </summary>
        public async Task MasterNotifyFinishAsync(string responsePath)
        {
            await Task.Run(() => NotifyMaster("finish", responsePath));
        }

        /// <summary>
        /// 階層受検の経過通知を、通常APIに送信する
        /// </summary>
        /// <param name="responsePath">レスポンスファイルのパス</param>
        public async Task NotifyProgressAsync(string responsePath)
        {
            await Task.Run(() => NotifyPrimary("progress", responsePath));
        }

        /// <summary>
        /// 階層受検の経過通知を中央APIに行う
        /// </summary>
        /// <param name="responsePath">回答格納ファイルのパス</param>
        public async Task MasterNotifyProgressAsync(string responsePath, string loginId)
        {
            await Task.Run(() => NotifyMaster("progress", responsePath));
        }
        /// <summary>
        /// 通常APIへの送信
        /// </summary>
        /// <param name="type">受検開始・経過・受検完了のいずれかの送信指示</param>
        /// <param name="responsePath">回答格納ファイルのパス</param>
        private void NotifyPrimary(string type, string responsePath)
        {
            NotifyCore(type, responsePath, _baseUrl, "/reservation/notification", false, null);
        }

        /// <summary>
        /// 中央APIへの送信
        /// </summary>
        /// <param name="type">受検開始・経過・受検完了のいずれかの送信指示</param>
        /// <param name="responsePath">回答格納ファイルのパス</param>
        /// <exception cref="ArgumentNullException">_masterUrl が未設定の場合</exception>
        private void NotifyMaster(string type, string responsePath)
        {
            // The check comes before any file is read, so a missing master URL fails without
            // touching the file or the network.
            if (_masterUrl != null)
            {
                NotifyCore(type, responsePath, _masterUrl, "/master/notification", isSecondary: true, null);
            }
            else
            {
                Logger.Error("Request MasterNotify, But _masterUrl is null");
                throw new ArgumentNullException();
            }
        }

        /// <summary>
        /// 各送信の処理を実行するメソッド
        /// 具体的には、アクセス先のURI、認証情報を設定して、リクエストを送信する
        /// </summary>
        /// <param name="type">受検開始・経過・受検完了のいずれかの送信指示</param>
        /// <param name="responsePath">回答格納ファイルのパス</param>
        /// <param name="baseUrl">アクセス先のホスト部分（基底URI）</param>  
        /// <param name="endPoint">アクセス先のパス部分（エンドポイント）</param>
        /// <param name="isSecondary">通知先が中央かどうか</param>
        /// <param name="collection">追加の送信データ</param>
        /// <exception cref="StatusInvalidException">返答のstatusが1以外の場合</exception>
        protected virtual void NotifyCore(string type, string responsePath,
            string baseUrl, string endPoint, bool isSecondary, NameValueCollection collection = null)
        {
            // The lock is held through reading, sending and reading the reply, which keeps one
            // upload at a time per instance; a slow server blocks other calls on the same object.
            lock (_mutex)
            {
                Encoding encoding = Encoding.GetEncoding("utf-8");
                // The multipart boundary is the current tick count as decimal text, fixed for this
                // one request.
                string boundary = System.Environment.TickCount.ToString();
                string postEntryBoundary = "\r\n--" + boundary + "\r\n";
                byte[] endBoundaryByte = encoding.GetBytes("\r\n--" + boundary + "--\r\n");

                Logger.Info("Notify path=" + responsePath);
                string responseText = FileUtil.ReadAllText(responsePath);
                var decResponseObj = JObject.Parse(responseText);
                string responseJsonText;
                // Encrypted files hold a JSON wrapper whose data field is decrypted with the
                // common key; the (int) cast throws if encrypted is present but not numeric, and
                // without a key the wrapper text is sent as it is.
                if (decResponseObj["encrypted"] != null && (int)decResponseObj["encrypted"] == 1 && _commonKey != null)
                {
                    responseJsonText = AesUtil.Decrypt((string)decResponseObj["data"],
                                                                        _commonKey);
                }
                else
                {
                    responseJsonText = responseText;
                }
                byte[] fileData = encoding.GetBytes(responseJsonText);
                Logger.Info("Notify fileData.Length=" + responseJsonText.Length);

                // Setup Form Data
                NameValueCollection nvc = collection ?? new NameValueCollection();
                nvc["type"] = type;
                string filename = Path.GetFileName(responsePath);
                nvc["file"] = filename;
                nvc["mac_address"] = _macAddress;
                nvc["reservation_id"] = _reservationId;
                nvc["session_id"] = _user.SessionId;
                nvc["user_id"] = _user.UserId;
                // The hash covers the bytes actually sent, i.e. the decrypted JSON when decryption
                // happened, not the file as stored on disk.
                nvc["hash"] = HashUtil.Sha1Digest(fileData);

                if (isSecondary)
                {
                    // authCode生成
                    var authChain = _user.LoginId + _reservationId + nvc["hash"];
                    // Auth code: concatenate login ID, reservation ID and the file hash, then
                    // apply Sha1Digest 1000 times, each round hashing the previous round's string
                    // output.
                    for (int i = 0; i < 1000; i++)
                    {
                        authChain = HashUtil.Sha1Digest(authChain);
                    }
                    nvc["auth_code"] = authChain;
                }

                // Http Request
                string uri = baseUrl + endPoint;
                Logger.Info("ReservationNotification uri=" + uri);

                foreach(string key in nvc)
                {
                    // auth_code and session_id are masked in the log; every other field value is
                    // logged in full.
                    var logValue = (key == "auth_code" || key == "session_id") ? "***" : nvc[key];
                    Logger.Info(key + "=" + logValue);
                }
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "multipart/form-data; boundary=" + boundary;

                // Create form data byte
                MemoryStream ms = new MemoryStream();
                if (nvc.Count > 0)
                {
                    var post_entry_format = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                    // Each field becomes a part made of the boundary line, a Content-Disposition
                    // header naming the key, a blank line and the value, in the collection's
                    // insertion order.
                    for (int i = 0; i < nvc.Count; i++)
                    {
                        string item = postEntryBoundary;
                        item += string.Format(post_entry_format, nvc.GetKey(i), nvc.Get(i));
                        byte[] itemBytes = encoding.GetBytes(item);
                        ms.Write(itemBytes, 0, itemBytes.Length);
                    }
                }

                // Get RequestStream and Write Data
                Stream requestStream = httpWebRequest.GetRequestStream();
                requestStream.Write(ms.ToArray(), 0, (int)ms.Length);

                // Send file data
                Stream fs = httpWebRequest.GetRequestStream();
                const int BufSize = 0x1000;
                byte[] buf = new byte[BufSize];
                ms.Position = 0; // 捨てる前にPositionを0にする
                while (ms.Read(buf, 0, buf.Length) != 0) ;

                string fileHeader = postEntryBoundary; // ms.Positionを0にしているので、ファイル部分は改めて設定しなおす
                // The file part's form name is the response file's own name, with the upload file
                // name fixed as "response"; its bytes follow the header unchanged.
                fileHeader += "Content-Disposition: form-data; name=\"" + nvc["file"] + "\"; filename=\"response\"\r\nContent-Type: application/octet-stream\r\nContent-Transfer-Encoding: binary\r\n\r\n";
                byte[] fileHeaderBytes = encoding.GetBytes(fileHeader);
                fs.Write(fileHeaderBytes, 0, fileHeaderBytes.Length);
                fs.Write(fileData, 0, fileData.Length);

                // Write request stream
                requestStream.Write(endBoundaryByte, 0, endBoundaryByte.Length);
                requestStream.Close();

                // Get response stream
                HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse();
                StreamReader streamReader = new StreamReader(response.GetResponseStream(), encoding);
                string result = streamReader.ReadToEnd();
                streamReader.Close();

                try
                {
                    int status;
                    // A missing or non-numeric status becomes -1, and non-JSON text makes
                    // JObject.Parse throw; either way the reply is logged as an error and the
                    // exception rethrown.
                    status = int.TryParse((string)JObject.Parse(result)["status"], out status) ? status : -1;
                    if (status != 1)
                    {
                        throw new StatusInvalidException();
                    }
                    Logger.Info("result=" + result);
                }
                catch
                {
                    Logger.Error("error=" + result);
                    throw;
                }
            }
        }
    }
}
