/*
 * Requests tied to one reservation: a notification sent as a multipart file upload and a rating
 * query. Both copy the caller's parameters and add reservation_id from the wrapped examination
 * item. It also hands out CbtDownload helpers bound to this reservation.
 */
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Utils;
using System.IO;
using System.Threading.Tasks;

namespace DalnoDex.Core.Clients
{
    public class Reservations : ApiBase
    {
        /// <summary>
        /// 試験情報
        /// </summary>
        public ExaminationListItem Item { get; }

        /// <summary>
        /// Each call creates a new helper that holds this wrapper and the two keys as given.
        /// </summary>
        public CbtDownload CbtDownload(string machineCommonKey, string menuCommonKey)
        {
            return new CbtDownload(this, machineCommonKey, menuCommonKey);
        }

        public Reservations(RemoteCbtClient client, ExaminationListItem item) : base(client)
        {
            Item = item;
        }

        /// <summary>
        /// 通知送信
        /// </summary>
        public Task<T> NotificationAsync<T>(Stream stream, object parameters)
        {
            // reservation_id is written after the caller's fields, so it replaces any value the
            // caller supplied. The parameters must include "file", which PostFileAsync uses to
            // name the uploaded stream.
            var paramDictionary = HttpClientHelper.FromObject(parameters);
            paramDictionary["reservation_id"] = Item.ReservationId;
            return Client.PostFileAsync<T>("/reservation/notification", paramDictionary, stream);
        }

        /// <summary>
        /// 評価取得
        /// </summary>
        public Task<T> RatingAsync<T>(object parameters)
        {
            // Form-encoded post. The shared client also adds the MAC address and engine fields
            // before sending.
            var paramDictionary = HttpClientHelper.FromObject(parameters);
            paramDictionary["reservation_id"] = Item.ReservationId;
            return Client.PostAsync<T>("/reservation/rating", paramDictionary);
        }
    }
}
