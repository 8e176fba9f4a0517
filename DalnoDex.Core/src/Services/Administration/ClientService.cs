/*
 * Asks the server whether a client's upload for one index file went through, and runs that check
 * for every user in the user list. CheckUploadAsync posts the MAC address and index name to
 * /client/check_upload and maps the JSON reply to Success, Error or Retriable.
 * CheckAllUsersUploadAsync calls it per user and repeats retriable checks while the caller's
 * callback agrees. On success it writes a per-user success marker; on error it removes the user's
 * per-file "-success" markers and throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Net.Http;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Services.Environment;
using Newtonsoft.Json.Linq;
using DalnoDex.Core.Exceptions;

namespace DalnoDex.Core.Services.Administration
{
    public class ClientService
    {
        public enum CheckUploadResponseStatusType
        {
            Success,
            Error,
            Retriable
        }
        
        private readonly string _baseUrl;
        private readonly string _macAddress;

        public ClientService(string baseUrl, string macAddress)
        {
            this._baseUrl = baseUrl;
            this._macAddress = macAddress;
        }

        /// <summary>
        /// Traced outcomes: {"status":1} gives (Success, null) and {"status":0} gives (Error,
        /// null). {"status":"RETRY","message":"busy"} gives (Retriable, "busy"). {"status":"1"} is
        /// a string, not an integer, so it gives (Error, message).
        /// </summary>
        public async Task<(CheckUploadResponseStatusType, string)> CheckUploadAsync(string indexPath)
        {
            string url = this._baseUrl + "/client/check_upload";
            HttpClient client = new HttpClient();
            FormUrlEncodedContent content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "type", "file" },
                { "mac_address", this._macAddress },
                { "index", indexPath },
            });
            
            string strResponse;
            try
            {
                HttpResponseMessage response = await  client.PostAsync(url, content);
                strResponse = (await response.Content.ReadAsStringAsync());
            }
            catch (HttpRequestException)
            {
                // Only HttpRequestException maps to Retriable, with a null message. The HTTP
                // status code is not inspected, so whatever body comes back is parsed below.
                return (CheckUploadResponseStatusType.Retriable, null);
            }

            Logger.Info("post=" + url);
            Logger.Info("response=" + strResponse);

            JObject data = JObject.Parse(strResponse);
            
            // An integer status is final: only the value 1 counts as success, and no message is
            // returned either way.
            if (data?["status"] != null && data["status"].Type == JTokenType.Integer)
            {
                if ((int)data["status"] == 1)
                {
                    return (CheckUploadResponseStatusType.Success, null);
                }
                return (CheckUploadResponseStatusType.Error, null);
            }

            var status = (string)data?["status"];
            var errStr = (string)data?["message"];

            // Any string status starting with "RET" is retriable and every other string status is
            // an error; in both cases the server's message is passed through.
            if (status.StartsWith("RET"))
            {
                return (CheckUploadResponseStatusType.Retriable, errStr);
            }
            return (CheckUploadResponseStatusType.Error, errStr);
        }

        /// <summary>
        /// Returns true when every user already has a success marker or checks out now. Returns
        /// false as soon as the callback declines another retry; an error outcome throws instead of
        /// returning.
        /// </summary>
        public async Task<bool> CheckAllUsersUploadAsync(IEnvironmentService environmentService, Func<string, bool> action = null)
        {
            var result = true;
            var userList = JArray.Parse(File.ReadAllText(environmentService.GetUserListPath()));
            foreach (JToken _userId in userList.Distinct())
            {
                var userId = (string)_userId;
                // A user with an existing success marker for this MAC address is skipped without
                // contacting the server.
                if (File.Exists(environmentService.GetUserSuccessPath(userId, _macAddress)))
                {
                    Logger.Info(userId + " has success file. (3)");
                    continue;
                }

                (CheckUploadResponseStatusType, string) uploadResult;
                while (true)
                {
                    // Only the file name of the user's index path is sent, not the full path.
                    uploadResult = await this.CheckUploadAsync(Path.GetFileName(environmentService.GetUserIndexPath(userId, this._macAddress)));
                    if (uploadResult.Item1 != CheckUploadResponseStatusType.Retriable)
                    {
                        break;
                    }

                    if (action == null)
                    {
                        // retriable error treat as Error
                        uploadResult.Item1 = CheckUploadResponseStatusType.Error;
                        break;
                    }

                    // The callback receives the server message, which is null after a network
                    // failure. True checks the same user again; false abandons all remaining
                    // users.
                    if (!action(uploadResult.Item2))
                    {
                        return false;
                    }
                }
                
                // Markers named after each entry's "file" value plus "-success" are deleted under
                // the responses, sounds and logs arrays, and arrays absent from the index are
                // skipped. The exception thrown afterwards stops the loop at the first failed
                // user.
                if (uploadResult.Item1 == CheckUploadResponseStatusType.Error)
                {
                    result = false;
                    var index = JObject.Parse(File.ReadAllText(environmentService.GetUserIndexPath(userId, this._macAddress)));
                    if (index["responses"] != null)
                    {
                        foreach (JToken response in index["responses"])
                        {
                            string responseSuccessPath = environmentService.GetUserFilePath(userId, (string)response["file"] + "-success");
                            if (File.Exists(responseSuccessPath))
                            {
                                File.Delete(responseSuccessPath);
                            }
                        }
                    }

                    if (index["sounds"] != null)
                    {
                        foreach (JToken response in index["sounds"])
                        {
                            string responseSuccessPath = environmentService.GetUserFilePath(userId, (string)response["file"] + "-success");
                            if (File.Exists(responseSuccessPath))
                            {
                                File.Delete(responseSuccessPath);
                            }
                        }
                    }

                    if (index["logs"] != null)
                    {
                        foreach (JToken response in index["logs"])
                        {
                            string responseSuccessPath = environmentService.GetUserFilePath(userId, (string)response["file"] + "-success");
                            if (File.Exists(responseSuccessPath))
                            {
                                File.Delete(responseSuccessPath);
                            }
                        }
                    }

                    throw new CbtServerResponseException(CbtExceptionType.InvalidStatusInCheckUpload, uploadResult.Item2);
                }
                else
                {
                    // File.Create makes an empty marker, truncating any existing one, and Close
                    // releases the handle at once so the skip check above can see it on a later
                    // run.
                    File.Create(environmentService.GetUserSuccessPath(userId, _macAddress)).Close();
                }
            }

            return result;
        }

        private bool HasSuccess(string path)
        {
            return File.Exists(path + "-success");
        }
    }
}
