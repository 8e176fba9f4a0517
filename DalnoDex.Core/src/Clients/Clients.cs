/*
 * Upload-related calls on the /client endpoints: an upload check, a file upload and a log report,
 * each posting the caller's parameters through the shared remote client; the two file calls also
 * send the given stream.
 */
using DalnoDex.Core.Services.Administration;
using System.IO;
using System.Threading.Tasks;

namespace DalnoDex.Core.Clients
{
    public class Clients : ApiBase, IUploadService
    {
        public Clients(RemoteCbtClient client) : base(client)
        {
        }

        public Task<UploadCheckResponse> CheckUploadAsync(object parameters)
        {
            return Client.PostAsync<UploadCheckResponse>("/client/check_upload", parameters);
        }

        public Task<UploadResponse> Upload(FileStream stream, object parameters)
        {
            return Client.PostFileAsync<UploadResponse>("/client/upload", parameters, stream);
        }

        public Task<T> LogReportAsync<T>(Stream stream, object parameters)
        {
            return Client.PostFileAsync<T>("/client/log_report", parameters, stream);
        }
    }
}
