/*
 * Requests results, summaries and reports from the /master endpoints for one user and, for the
 * first two, one reservation. Each call copies the caller's parameters into a dictionary, adds the
 * user's session and user ids, and attaches an auth code. The code comes from applying SHA-1 1000
 * times in a row to the login id, joined with the reservation id for the result and summary calls.
 * The report calls instead name their type and send no reservation id.
 */
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;
using System.Threading.Tasks;

namespace DalnoDex.Core.Clients
{
    public class Masters : ApiBase
    {
        private readonly User _user;
        private readonly ExaminationListItem _item;
        public Masters(RemoteCbtClient client, User user, ExaminationListItem item) : base (client)
        {
            _user = user;
            _item = item;
        }

        public Task<ResultResponse> GetResult(object parameters)
        {
            var toDictionary = HttpClientHelper.FromObject(parameters);
            // Fixed keys are set after the caller's values, so they replace any keys of the same
            // name.
            toDictionary["reservation_id"] = _item.ReservationId;
            toDictionary["session_id"] = _user.SessionId;
            toDictionary["user_id"] = _user.UserId;
            var authCode = _user.LoginId + _item.ReservationId;
            // Each round hashes the previous digest, so for login id "u1" and reservation 42 the
            // chain starts from "u142" and the 1000th digest is sent.
            for (int i = 0; i < 1000; i++)
            {
                authCode = HashUtil.Sha1Digest(authCode);
            }
            toDictionary["auth_code"] = authCode;
            return Client.PostAsync<ResultResponse>("/master/get_result", toDictionary);
        }

        public Task<ResultResponse> GetSummary(object parameters)
        {
            var toDictionary = HttpClientHelper.FromObject(parameters);
            toDictionary["reservation_id"] = _item.ReservationId;
            toDictionary["session_id"] = _user.SessionId;
            toDictionary["user_id"] = _user.UserId;
            var authCode = _user.LoginId + _item.ReservationId;
            for (int i = 0; i < 1000; i++)
            {
                authCode = HashUtil.Sha1Digest(authCode);
            }
            toDictionary["auth_code"] = authCode;
            return Client.PostAsync<ResultResponse>("/master/get_summary", toDictionary);
        }

        public Task<ResultResponse> GetFinishCertificateReport(object parameters)
        {
            var toDictionary = HttpClientHelper.FromObject(parameters);
            toDictionary["type"] = "finish_certificate_report";
            toDictionary["session_id"] = _user.SessionId;
            toDictionary["user_id"] = _user.UserId;
            // Report auth codes start from the login id alone, as these calls carry no
            // reservation.
            var authCode = _user.LoginId;
            for (int i = 0; i < 1000; i++)
            {
                authCode = HashUtil.Sha1Digest(authCode);
            }
            toDictionary["auth_code"] = authCode;
            return Client.PostAsync<ResultResponse>("/master/finish_certificate_report", toDictionary);
        }

        public Task<ResultResponse> GetUserReport(object parameters)
        {
            var toDictionary = HttpClientHelper.FromObject(parameters);
            toDictionary["type"] = "user_report";
            toDictionary["session_id"] = _user.SessionId;
            toDictionary["user_id"] = _user.UserId;
            var authCode = _user.LoginId;
            for (int i = 0; i < 1000; i++)
            {
                authCode = HashUtil.Sha1Digest(authCode);
            }
            toDictionary["auth_code"] = authCode;
            return Client.PostAsync<ResultResponse>("/master/user_report", toDictionary);
        }

    }
}
