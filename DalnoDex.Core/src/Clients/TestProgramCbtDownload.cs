/*
 * Fetches a test program's exam files by POST to the test program download endpoint and opens them
 * the same way as reservation downloads. The index and setting are opened with MachineCommonKey;
 * statement groups are opened with MenuCommoneKey and built through DataParted.Create. Unlike the
 * reservation version, it sends no reservation id, takes its paths from the given item, and uses
 * the TestPrograms instance only for its remote client.
 */
using DalnoDex.Core.Clients.Downloaders;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Index;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;
using System.Threading.Tasks;

namespace DalnoDex.Core.Clients
{
    public class TestProgramCbtDownload : ApiBase
    {
        public ExaminationListItem Item { get; }
        public string MachineCommonKey { get; }
        public string MenuCommoneKey { get; }

        public TestProgramCbtDownload(TestPrograms testPrograms, ExaminationListItem item, string machineCommonKey, string menuCommoneKey) : base(testPrograms.Client)
        {
            Item = item;
            MachineCommonKey = machineCommonKey;
            MenuCommoneKey = menuCommoneKey;
        }

        public Task<T> DownloadAsync<T>(object parameters)
        {
            // Only type is forced to "file"; every other key comes from the caller's parameters.
            var toDictionary = HttpClientHelper.FromObject(parameters);
            toDictionary["type"] = "file";
            return Client.PostAsync<T>("/test_program/cbt_download", toDictionary);
        }

        public async Task<DataIndex> DataIndexAsync()
        {
            // The index is fetched from the item path plus "/data-index" and opened with the
            // machine key.
            var dataResponse = await DownloadAsync<DataResponse>(new DownloadParameters(Item.Path + "/data-index"));
            dataResponse.DecryptAndValidate(MachineCommonKey);
            return CoreJsonConverter.DeserializeObject<DataIndex>(dataResponse.Data);
        }

        public async Task<DataSetting> DataSettingAsync()
        {
            var dataResponse = await DownloadAsync<DataResponse>(new DownloadParameters(Item.Path + "/data-setting"));
            dataResponse.DecryptAndValidate(MachineCommonKey);
            return CoreJsonConverter.DeserializeObject<DataSetting>(dataResponse.Data);
        }

        public async Task<DataParted> DataPartedAsync(string groupStatementId)
        {
            // Group files sit under the item path, e.g. path "p" and group "g1" give "p/g1".
            var dataResponse = await DownloadAsync<DataResponse>(new DownloadParameters(Item.Path + "/" + groupStatementId));
            dataResponse.DecryptAndValidate(MenuCommoneKey);
            return DataParted.Create(dataResponse, groupStatementId);
        }

        public async Task<DebugQuestionResponse> DebugQuestionAsync(string url, string[] statementIds, string testProgramUserId, string skill, string path, string sessionId)
        {
            // Statement ids are joined with commas and sent with the test program user, skill,
            // path and session, none of which come from Item.
            return await Client.PostFullUrlAsync<DebugQuestionResponse>(url, new TestProgramDebugQuestionParameters(string.Join(",", statementIds), testProgramUserId, skill, path, sessionId));
        }
    }
}
