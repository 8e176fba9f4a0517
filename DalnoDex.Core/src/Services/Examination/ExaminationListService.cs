/*
 * Fetches the user's examination list from the server and turns each JSON entry into an
 * ExaminationItem. The request posts the user id, session id and MAC address, and the raw response
 * is logged. Each array element is relabelled with a numbering prefix before its fields are copied
 * into an item, and the items keep the array order.
 */
using System.Collections.Generic;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Utils;
using Newtonsoft.Json.Linq;
using System.Collections.Specialized;

namespace DalnoDex.Core.Services.Examination
{
    public class ExaminationListService
    {
        private readonly string _baseUrl;
        private readonly User _user;
        private readonly string _macAddress;

        public ExaminationListService(string baseUrl, User user, string macAddress)
        {
            _baseUrl = baseUrl;
            _user = user;
            _macAddress = macAddress;
        }

        public List<ExaminationItem> GetExaminationList()
        {
            using (var wc = new ExtWebClient())
            {
                wc.PostParam = new NameValueCollection
                {
                    ["user_id"] = _user.UserId,
                    ["session_id"] = _user.SessionId,
                    ["mac_address"] = _macAddress
                };
                var response = wc.DownloadString(_baseUrl + "/user/examination_list");
                Logger.Info(("response=" + response));

                var jsonArray = JArray.Parse(response);
                var result = new List<ExaminationItem>();
                // Position in the array, used only to build the name prefix.
                int count = 0;
                foreach (var jsonItem in jsonArray)
                {
                    // The first entry gets "1-2. " and the rest are numbered from 1 under "2-":
                    // names A, B, C become "1-2. A", "2-1. B", "2-2. C". A missing name leaves
                    // just the prefix.
                    if (count == 0)
                    {
                        jsonItem["examination_name"] = "1-2. " + jsonItem["examination_name"]?.ToString();
                    }
                    else
                    {
                        jsonItem["examination_name"] = "2-" + count + ". " + jsonItem["examination_name"]?.ToString();
                    }
                    // take_exam_status must be a numeric string, since int.Parse throws on null or
                    // other text; Enum.ToObject accepts any integer, so values outside the named
                    // statuses pass through.
                    var item = new ExaminationItem(
                        (string)jsonItem["examination_name"],
                        (string)jsonItem["reservation_id"],
                        (string)jsonItem["skill"],
                        (JArray)jsonItem["skill_list"],
                        (string)jsonItem["explain_id"],
                        (ExaminationItemStatus)System.Enum.ToObject(typeof(ExaminationItemStatus), int.Parse((string)jsonItem["take_exam_status"])),
                        (string)jsonItem["path"],
                        jsonItem["response"],
                        (string)jsonItem["fixed_item_groups"],
                        (string)jsonItem["ft_item_groups"]
                    );

                    result.Add(item);
                    count++;
                }
                return result;
            }
        }
    }
}
