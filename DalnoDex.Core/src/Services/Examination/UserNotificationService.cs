/*
 * Uploads a user's response file to the base server's /user/notification as a multipart POST
 * tagged start, finish or progress, using the session and user IDs of the User given at
 * construction. The async methods run the same blocking work on the thread pool. Unlike the
 * reservation notifier there is no lock, no decryption, no reservation ID and no auth code. The
 * file text is sent as read, and a reply whose status is not 1 raises StatusInvalidException.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using DalnoDex.Core.Models;
using DalnoDex.Core.Utils;

namespace DalnoDex.Core.Services.Examination
{
    public class UserNotificationService
    {
        private readonly string _baseUrl;
        private readonly User _user;
        private readonly string _macAddress;

        public UserNotificationService(string baseUrl, User user, string macAddress)
        {
            _baseUrl = baseUrl;
            _user = user;
            _macAddress = macAddress;
        }

        public void NotifyStart(string responsePath)
        {
            // Session and user IDs are read from the User at call time.
            Notify(_user.SessionId, _user.UserId, "start", responsePath);
        }

        public async Task NotifyStartAsync(string responsePath)
        {
            await Task.Run(() => NotifyStart(responsePath));
        }

        public void NotifyFinish(string responsePath)
        {
            Notify(_user.SessionId, _user.UserId, "finish", responsePath);
        }

        public async Task NotifyFinishAsync(string responsePath)
        {
            await Task.Run(() => NotifyFinish(responsePath));
        }

        public async Task NotifyProgressAsync(string responsePath)
        {
            await Task.Run(() => Notify(_user.SessionId, _user.UserId, "progress", responsePath));
        }

        private void Notify(string sessionId, string userId, string type, string responsePath)
        {
            Encoding encoding = Encoding.GetEncoding("utf-8");
            // The boundary comes from the tick count as decimal text; calls started within the
            // same tick share a boundary value, each in its own request.
            string boundary = System.Environment.TickCount.ToString();
            string entryBoundary = "\r\n--" + boundary + "\r\n";
            byte[] entryBoundaryByte = encoding.GetBytes(entryBoundary);
            byte[] endBoundaryByte = encoding.GetBytes("\r\n--" + boundary + "--\r\n");

            // The file is read as text and re-encoded as UTF-8; these bytes are both the hash
            // input and the uploaded content.
            byte[] fileData = encoding.GetBytes(FileUtil.ReadAllText(responsePath));

            // Setup Form Data
            var nvc = new NameValueCollection();
            nvc["type"] = type;
            string filename = Path.GetFileName(responsePath);
            nvc["file"] = filename;
            nvc["mac_address"] = _macAddress;
            nvc["session_id"] = sessionId;
            nvc["user_id"] = userId;
            // BitConverter formats the SHA-1 bytes as dash-separated uppercase hex, e.g.
            // "AB-CD-EF", which then has its dashes removed and is lowered to "abcdef".
            SHA1CryptoServiceProvider sha1Sp = new SHA1CryptoServiceProvider();
            var fileHashByte = sha1Sp.ComputeHash(fileData);
            nvc["hash"] = BitConverter.ToString(fileHashByte).Replace("-", string.Empty).ToLower();

            // Http Request
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(_baseUrl + "/user/notification");
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "multipart/form-data; boundary=" + boundary;

            // Create form data byte
            MemoryStream ms = new MemoryStream();
            if (nvc.Count > 0)
            {
                string formItem = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                // Each field is written as a boundary line, a Content-Disposition header with the
                // key, a blank line and the value, in insertion order: type, file, mac_address,
                // session_id, user_id, hash.
                for (int i = 0; i < nvc.Count; i++)
                {
                    string item = entryBoundary;
                    item += string.Format(formItem, nvc.GetKey(i), nvc.Get(i));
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

            string fileHeader = entryBoundary; // ms.Positionを0にしているので、ファイル部分は改めて設定しなおす
            // The file part is named after the response file, while the declared upload file name
            // is always "response".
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
                // A missing or non-numeric status maps to -1 and non-JSON makes Parse throw; both
                // end in the error log and a rethrow.
                status = int.TryParse((string)JObject.Parse(result)["status"], out status) ? status : -1;
                if (status != 1)
                {
                    throw new StatusInvalidException();
                }
                Logger.Info("result=" + result);
            }
            catch
            {
                Logger.Error("UserNotificationResponse=" + result);
                throw;
            }
        }

    }
}
