/*
 * Posts files from a local directory to the server's /client/upload endpoint, one request per
 * file, as hand-built multipart/form-data bodies. Upload and UploadSound both write four form
 * fields (type, user_id, file, mac_address), then one file part, then the closing delimiter, and
 * then parse the JSON reply; they throw CbtServerResponseException or CbtException unless status
 * is 1. Upload can decrypt encrypted response JSON with the common key, while UploadSound reads
 * the file with ".ogg" appended. The async wrappers choose the type string and run the blocking
 * call on the thread pool.
 */
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace DalnoDex.Core.Services.Administration
{
    public class UploadService
    {
        private readonly string _baseUrl;
        private readonly string _macAddress;
        private readonly string _localDir;
        private readonly string _userId;
        /// <summary>
        /// Optional. It is read only when a "responses" file has encrypted set to 1; for every
        /// other upload it may stay null.
        /// </summary>
        private readonly string _commonKey;

        public UploadService(string baseUrl, string macAddress, string localDir, string userId, string commonKey = null)
        {
            _baseUrl = baseUrl;
            _macAddress = macAddress;
            _localDir = localDir;
            _userId = userId;
            _commonKey = commonKey;
        }

        /// <summary>
        /// Sends one file from localDir as multipart/form-data and throws unless the server answers
        /// with integer status 1.
        /// </summary>
        public void Upload(string type, string file)
        {
            Logger.Info($"Upload, type={type}, file={file}");
            Encoding encoding = Encoding.GetEncoding("utf-8");
            // The boundary is the tick count as text, e.g. "123456"; parts are separated by
            // "\r\n--123456\r\n".
            string boundary = System.Environment.TickCount.ToString();
            string boundarystr = "\r\n--" + boundary + "\r\n";
            // The closing delimiter adds "--", "\r\n--123456--\r\n", which marks the end of the
            // body.
            byte[] boundarybytes = encoding.GetBytes("\r\n--" + boundary + "--\r\n");
            NameValueCollection nvc = new NameValueCollection
            {
                ["type"] = type,
                ["user_id"] = _userId,
                ["file"] = file,
                ["mac_address"] = _macAddress
            };
            HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(_baseUrl + "/client/upload");
            wr.Method = "POST";
            // The header names the bare boundary, e.g. "123456"; the body delimiters put "--" in
            // front of it, as the multipart format requires.
            wr.ContentType = "multipart/form-data; boundary=" + boundary;
            MemoryStream mem = new MemoryStream();
            // Field order follows insertion: type, user_id, file, mac_address.
            if (nvc.Count > 0)
            {
                string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                for (int i = 0; i < nvc.Count; i++)
                {
                    string kv = boundarystr;
                    // Each part is CRLF, "--boundary", CRLF, the disposition header, a blank line
                    // and the value. For type=logs, the first part (after its CRLF is skipped)
                    // reads "--123456\r\nContent-Disposition: form-data;
                    // name=\"type\"\r\n\r\nlogs".
                    kv += string.Format(formdataTemplate, nvc.GetKey(i), nvc.Get(i));
                    byte[] tmp = encoding.GetBytes(kv);
                    // The body has to start with "--boundary", so the first part skips the leading
                    // two bytes, the CRLF of boundarystr.
                    if (i == 0)
                        mem.Write(tmp, 2, tmp.Length - 2);
                    else
                        mem.Write(tmp, 0, tmp.Length);
                }
            }
            Stream rsm = wr.GetRequestStream();
            // All form fields are buffered in memory and written in one call before the file is
            // opened, so they precede the file part in the body.
            rsm.Write(mem.ToArray(), 0, (int)mem.Length);
            // The path is joined with "/", so file is taken as relative to localDir. The same
            // string is also sent as the file field, the part name and the filename.
            var path = _localDir + "/" + file;
            Stream uploadMemoryStream;
            // Response files are JSON; when "encrypted" is 1, the "data" value is decrypted with
            // the common key and the plain text is sent instead of the file bytes.
            if (type == "responses")
            {
                var str = File.ReadAllText(path);
                var responseKeyValuePairs = JObject.Parse(str);
                // A missing "encrypted" key, or any value other than 1, sends the file text
                // unchanged as UTF-8 bytes.
                if (responseKeyValuePairs["encrypted"] != null && (int)responseKeyValuePairs["encrypted"] == 1)
                {
                    // An encrypted response cannot be sent without a key, so this fails before
                    // anything after the form fields is written.
                    if (_commonKey == null)
                    {
                        throw new CbtException(CbtExceptionType.CantUpload, "暗号化されていますがCommonKeyが設定されていません。");
                    }
                    var decrypted = AesUtil.Decrypt((string)responseKeyValuePairs["data"], _commonKey);
                    // The decrypted string is re-encoded as UTF-8 and then streamed exactly like
                    // plain file content.
                    uploadMemoryStream = new MemoryStream(Encoding.UTF8.GetBytes(decrypted));
                }
                else
                {
                    uploadMemoryStream = new MemoryStream(Encoding.UTF8.GetBytes(str));
                }
            }
            else
            {
                // All other types send the file bytes as stored, with no parsing.
                uploadMemoryStream = new FileStream(path, FileMode.Open, FileAccess.Read);
            }
            Stream requestStream = wr.GetRequestStream();
            byte[] buffer = new Byte[4096];
            string headerTemplate = boundarystr;
            // The part name equals the file field value, and the file content follows the blank
            // line verbatim as binary.
            headerTemplate += "Content-Disposition: form-data; name=\"" + nvc["file"] + "\"; filename=\"" + file + "\"\r\n" +
                                                                        "Content-Type: application/octet-stream\r\n" +
                                                                        "Content-Transfer-Encoding: binary\r\n\r\n";
            byte[] headerDatafile = encoding.GetBytes(headerTemplate);
            requestStream.Write(headerDatafile, 0, headerDatafile.Length);
            // Copies in 4096-byte chunks until Read returns 0. A 10000-byte file is sent as 4096,
            // 4096 and 1808 bytes.
            while (true)
            {
                int readsize = uploadMemoryStream.Read(buffer, 0, buffer.Length);
                if (readsize == 0)
                {
                    break;
                }
                requestStream.Write(buffer, 0, readsize);
            }
            uploadMemoryStream.Close();
            // The closing delimiter follows the whole file content. Closing the request stream
            // here ends the body before the response is requested.
            rsm.Write(boundarybytes, 0, boundarybytes.Length);
            rsm.Close();
            HttpWebResponse res = (HttpWebResponse)wr.GetResponse();
            StreamReader sr = new StreamReader(res.GetResponseStream(), encoding);
            string response = sr.ReadToEnd();
            sr.Close();
            Logger.Debug("response=" + response);
            // A reply that is not JSON makes Parse throw; its raw text has already been logged at
            // Debug level just above.
            JObject result = JObject.Parse(response);
            // A missing or non-integer status counts as failure; a string message from the server
            // is carried in CbtServerResponseException.
            if (result["status"].Type != JTokenType.Integer || (int)result["status"] != 1)
            {
                // A message that exists but is not a string falls through to the plain
                // CbtException, which carries no server text.
                if (result["message"] != null && result["message"].Type == JTokenType.String)
                {
                    var message = (string)result["message"];
                    throw new CbtServerResponseException(CbtExceptionType.InvalidStatusInUpload, message);
                }
                else
                {
                    throw new CbtException(CbtExceptionType.InvalidStatusInUpload);
                }
            }
        }

        /// <summary>
        /// Uses the same body layout as Upload, but it reads localDir plus file plus ".ogg" through
        /// Path.Combine, sends the raw bytes with no JSON handling, and logs the reply at Info
        /// level.
        /// </summary>
        public void UploadSound(string type, string file)
        {
            Logger.Info($"UploadSound, type={type}, file={file}(.ogg)");
            Encoding encoding = Encoding.GetEncoding("utf-8");
            string boundary = System.Environment.TickCount.ToString();
            string boundarystr = "\r\n--" + boundary + "\r\n";
            byte[] boundarybytes = encoding.GetBytes("\r\n--" + boundary + "--\r\n");

            // When type is "index", the file field and the part name become "index", while the
            // filename in the part header keeps the name that was passed. For any other type, both
            // use the passed name.
            NameValueCollection nvc = new NameValueCollection
            {
                ["type"] = type,
                ["user_id"] = _userId,
                ["file"] = type == "index" ? "index" : file,
                ["mac_address"] = _macAddress
            };

            HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(_baseUrl + "/client/upload");
            wr.Method = "POST";
            wr.ContentType = "multipart/form-data; boundary=" + boundary;
            MemoryStream mem = new MemoryStream();
            if (nvc.Count > 0)
            {
                string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                for (int i = 0; i < nvc.Count; i++)
                {
                    string kv = boundarystr;
                    kv += string.Format(formdataTemplate, nvc.GetKey(i), nvc.Get(i));
                    byte[] tmp = encoding.GetBytes(kv);
                    if (i == 0)
                        mem.Write(tmp, 2, tmp.Length - 2);
                    else
                        mem.Write(tmp, 0, tmp.Length);
                }
            }

            Stream rsm = wr.GetRequestStream();
            rsm.Write(mem.ToArray(), 0, (int)mem.Length);

            //ファイル自体を送る
            FileStream fs = new FileStream(Path.Combine(_localDir, (file + ".ogg")), FileMode.Open, FileAccess.Read);
            // The form fields go through rsm and the file part through rs, which is fetched by a
            // second GetRequestStream call. The closing delimiter is then written through rsm,
            // giving the order fields, file part, delimiter.
            Stream rs = wr.GetRequestStream();
            byte[] buffer = new Byte[4096];
            mem.Position = 0;
            while (mem.Read(buffer, 0, buffer.Length) != 0) { }
            string hh = boundarystr;
            hh += "Content-Disposition: form-data; name=\"" + nvc["file"] + "\"; filename=\"" + file + "\"\r\n" +
                                                                        "Content-Type: application/octet-stream\r\n" +
                                                                        "Content-Transfer-Encoding: binary\r\n\r\n";
            byte[] heddata = encoding.GetBytes(hh);
            rs.Write(heddata, 0, heddata.Length);
            while (true)
            {
                int readsize = fs.Read(buffer, 0, buffer.Length);
                if (readsize == 0)
                {
                    break;
                }
                rs.Write(buffer, 0, readsize);
            }
            rsm.Write(boundarybytes, 0, boundarybytes.Length);
            rsm.Close();

            // The sound file is closed only after the closing delimiter has been written and rsm
            // has been closed.
            fs.Close();
            HttpWebResponse res = (HttpWebResponse)wr.GetResponse();
            StreamReader sr = new StreamReader(res.GetResponseStream(), encoding);
            string result = sr.ReadToEnd();
            sr.Close();
            Logger.Info("result=" + result);
            JObject resultJson = JObject.Parse(result);
            // Here status is cast directly, so a non-integer status throws during the cast rather
            // than taking the message branch.
            if ((int)resultJson["status"] != 1)
            {
                if (resultJson["message"] != null && resultJson["message"].Type == JTokenType.String)
                {
                    var message = (string)resultJson["message"];
                    throw new CbtServerResponseException(CbtExceptionType.InvalidStatusInUploadSound, message);
                }
                else
                {
                    throw new CbtException(CbtExceptionType.InvalidStatusInUploadSound);
                }
            }
        }

        /// <summary>
        /// All async wrappers run the blocking upload on the thread pool; the type string decides
        /// server handling.
        /// </summary>
        public Task UploadAsync(string type, string file)
        {
            return Task.Run(() => Upload(type, file));
        }

        /// <summary>
        /// Goes through Upload, not UploadSound, so the index file is sent under its exact name
        /// without ".ogg".
        /// </summary>
        public Task UploadIndexAsync(string file)
        {
            return Task.Run(() => Upload("index", file));
        }

        /// <summary>
        /// "responses" is the only type for which Upload parses the file as JSON and may decrypt
        /// it, so this path needs the common key for encrypted files.
        /// </summary>
        public Task UploadResponseAsync(string file)
        {
            return Task.Run(() => Upload("responses", file));
        }

        public Task UploadSoundAsync(string file)
        {
            // Sound uploads use type "sounds", so the file field and the part name carry the given
            // name rather than "index".
            return Task.Run(() => UploadSound("sounds", file));
        }

        public Task UploadLogAsync(string file)
        {
            return Task.Run(() => Upload("logs", file));
        }
    }
}
