/*
 * Fetches one reservation's exam files from the server and turns each into a model. Every file
 * arrives as a DataResponse envelope: the index, setting and external setting are opened with
 * MachineCommonKey, while each group of statements is opened with MenuCommoneKey and built by
 * DataParted.Create. A file can be fetched in two ways: by POST to the reservation download
 * endpoint, naming a path, or by GET on a full URL. Both routes then run the same
 * decrypt-and-deserialize step. The reservation supplies the remote client and the reservation id
 * sent with downloads and debug requests.
 */
using DalnoDex.Core.Clients.Downloaders;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Index;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;
using System;
using System.Threading.Tasks;

namespace DalnoDex.Core.Clients
{
    public class CbtDownload : ApiBase
    {
        public Reservations Reservations { get; }

        public string MachineCommonKey { get; }
        public string MenuCommoneKey { get; }

        public CbtDownload(Reservations reservations, string machineCommonKey, string menuCommoneKey) : base(reservations.Client)
        {
            Reservations = reservations;
            MachineCommonKey = machineCommonKey;
            MenuCommoneKey = menuCommoneKey;
        }

        /// <summary>
        /// Turns the caller's parameter object into a dictionary and then sets type and
        /// reservation_id, so those two keys replace any same-named values the caller passed.
        /// </summary>
        public Task<T> DownloadAsync<T>(object parameters)
        {
            var toDictionary = HttpClientHelper.FromObject(parameters);
            toDictionary["type"] = "file";
            toDictionary["reservation_id"] = Reservations.Item.ReservationId;
            return Client.PostAsync<T>("/reservation/cbt_download", toDictionary);
        }

        public async Task<DataIndex> DataIndexAsync()
        {
            // The file path is the reservation path plus a fixed name, e.g. Path "r1" gives
            // "r1/data-index"; the envelope is decrypted with the machine key before its Data is
            // deserialized.
            var dataResponse = await DownloadAsync<DataResponse>(new DownloadParameters(Reservations.Item.Path + "/data-index"));
            dataResponse.DecryptAndValidate(MachineCommonKey);
            return CoreJsonConverter.DeserializeObject<DataIndex>(dataResponse.Data);
        }

        public async Task<DataSetting> DataSettingAsync()
        {
            var dataResponse = await DownloadAsync<DataResponse>(new DownloadParameters(Reservations.Item.Path + "/data-setting"));
            dataResponse.DecryptAndValidate(MachineCommonKey);
            return CoreJsonConverter.DeserializeObject<DataSetting>(dataResponse.Data);
        }

        public async Task<DataParted> DataPartedAsync(string groupStatementId)
        {
            // Group files are named by the group statement id under the reservation path and are
            // opened with the menu key, not the machine key.
            var dataResponse = await DownloadAsync<DataResponse>(new DownloadParameters(Reservations.Item.Path + "/" + groupStatementId));
            dataResponse.DecryptAndValidate(MenuCommoneKey);
            return DataParted.Create(dataResponse,groupStatementId);
        }

        public async Task<DataSetting> ExtDataSettingAsync(string filename)
        {
            // Here the caller gives the whole file path, not a name under the reservation path.
            var dataResponse = await DownloadAsync<DataResponse>(new DownloadParameters(filename));
            dataResponse.DecryptAndValidate(MachineCommonKey);
            return CoreJsonConverter.DeserializeObject<DataSetting>(dataResponse.Data);
        }

        /// <summary>
        /// GET-based overload used by the methods that take a full URL; no type or reservation_id
        /// is added.
        /// </summary>
        public Task<T> DownloadAsync<T>(string url)
        {
            return Client.GetAsync<T>(url);
        }

        public async Task<DataIndex> DataIndexAsync(string url)
        {
            var dataResponse = await DownloadAsync<DataResponse>(url);
            dataResponse.DecryptAndValidate(MachineCommonKey);
            return CoreJsonConverter.DeserializeObject<DataIndex>(dataResponse.Data);
        }

        public async  Task<DataSetting> DataSettingAsync(string url)
        {
            var dataResponse = await DownloadAsync<DataResponse>(url);
            dataResponse.DecryptAndValidate(MachineCommonKey);
            return CoreJsonConverter.DeserializeObject<DataSetting>(dataResponse.Data);
        }

        public async Task<DataParted> DataPartedAsync(string url, string groupStatementId)
        {
            // Same key split as the path-based DataPartedAsync: group data uses the menu key.
            var dataResponse = await DownloadAsync<DataResponse>(url);
            dataResponse.DecryptAndValidate(MenuCommoneKey);
            return DataParted.Create(dataResponse, groupStatementId);
        }

        public async Task<DebugQuestionResponse> DebugQuestionAsync(string url, string[] statementIds)
        {
            // Statement ids are sent as one comma-joined string, e.g. ["s1","s2"] becomes "s1,s2";
            // an empty array sends an empty string.
            return await Client.PostFullUrlAsync<DebugQuestionResponse>(url, new DebugQuestionParameters(string.Join(",", statementIds), Reservations.Item.ReservationId));
        }

        public async Task<ForceTimeResponse> ForceTimeAsync(string url)
        {
            var forceTimeResponse = await DownloadAsync<ForceTimeResponse>(url);
            // Only a status equal to ResponseStatusType.Success is accepted; any other value ends
            // the call with a plain Exception carrying the received status.
            if (forceTimeResponse.Status != ResponseStatusType.Success)
            {
                throw new Exception($"ForceTimeUrl Response Status is {forceTimeResponse.Status} not Success(1)");
            }
            return forceTimeResponse;
        }
    }
}
