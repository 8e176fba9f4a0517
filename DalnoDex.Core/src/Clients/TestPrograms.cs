/*
 * Test program endpoints on the remote client: login and menu requests posted to the /test_program
 * paths, a menu request to a caller-supplied full URL, and a factory for download helpers bound to
 * one item and its two keys.
 */
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Index;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;
using System.Threading.Tasks;

namespace DalnoDex.Core.Clients
{
    public class TestPrograms : ApiBase
    {
        public TestPrograms(RemoteCbtClient client) : base(client)
        {
        }

        public TestProgramCbtDownload CbtDownload(ExaminationListItem item, string machineCommonKey, string menuCommonKey)
        {
            return new TestProgramCbtDownload(this, item, machineCommonKey, menuCommonKey);
        }

        public Task<T> LoginAsync<T>(object parameters)
        {
            return Client.PostAsync<T>("/test_program/login", parameters);
        }

        public Task<T> MenuAsync<T>(object parameters)
        {
            return Client.PostAsync<T>("/test_program/menu", parameters);
        }

        public Task<T> MenuFullUrlAsync<T>(string url, object parameters)
        {
            return Client.PostFullUrlAsync<T>(url, parameters);
        }
    }
}
