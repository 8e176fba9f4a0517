/*
 * Wraps the two exam data requests, check_version and download, for one reservation and one
 * logged-in user. Each request adds the same identifying fields to the caller's parameters, so
 * those fields win over any caller value with the same name. The auth_code field is derived from
 * the login id and the reservation id.
 */
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Utils;
using System.Threading.Tasks;

namespace DalnoDex.Core.Clients
{
    public class ExamData : ApiBase
    {
        /// <summary>
        /// 試験情報
        /// </summary>
        public ExaminationListItem Item { get; }

        public User User { get; }
        
        public ExamData(RemoteCbtClient client, ExaminationListItem item, User user) : base(client)
        {
            Item = item;
            User = user;
        }

        /// <summary>
        /// T is the type the JSON reply is deserialized into.
        /// </summary>
        public Task<T> CheckVersionAsync<T>(object parameters)
        {
            var paramDictionary = HttpClientHelper.FromObject(parameters);
            paramDictionary["reservation_id"] = Item.ReservationId;
            paramDictionary["user_id"] = User.UserId;
            paramDictionary["session_id"] = User.SessionId;
            // The seed is the login id joined directly to the reservation id. Each of the 1000
            // rounds hashes the previous round's digest string, so the server must repeat the same
            // number of rounds to check it.
            string auth_code = User.LoginId + Item.ReservationId;
            for (int i = 0; i < 1000; i++)
            {
                auth_code = HashUtil.Sha1Digest(auth_code);
            }
            paramDictionary["auth_code"] = auth_code;
            // The request type is sent as its numeric enum value, for example "2" rather than a
            // name.
            paramDictionary["request_type"] = ((int)(Item.ExamDataDownload.RequestType)).ToString();
            return Client.PostAsync<T>("/exam_data/check_version", paramDictionary);
        }

        /// <summary>
        /// Builds the same parameter set as CheckVersionAsync, including the 1000-round auth_code,
        /// and differs only in the endpoint.
        /// </summary>
        public Task<T> DownloadAsync<T>(object parameters)
        {
            var paramDictionary = HttpClientHelper.FromObject(parameters);
            paramDictionary["reservation_id"] = Item.ReservationId;
            paramDictionary["user_id"] = User.UserId;
            paramDictionary["session_id"] = User.SessionId;
            string auth_code = User.LoginId + Item.ReservationId;
            for (int i = 0; i < 1000; i++)
            {
                auth_code = HashUtil.Sha1Digest(auth_code);
            }
            paramDictionary["auth_code"] = auth_code;
            paramDictionary["request_type"] = ((int)(Item.ExamDataDownload.RequestType)).ToString();
            return Client.PostAsync<T>("/exam_data/download", paramDictionary);
        }
    }
}
