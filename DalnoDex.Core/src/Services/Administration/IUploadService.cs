/*
 * Declares one upload taking an open FileStream and an untyped parameters object, returning the
 * UploadResponse asynchronously.
 */
using DalnoDex.Core.Clients;
using System.IO;
using System.Threading.Tasks;

namespace DalnoDex.Core.Services.Administration
{
    public interface IUploadService
    {
        Task<UploadResponse> Upload(FileStream stream, object parameters);
    }
}
