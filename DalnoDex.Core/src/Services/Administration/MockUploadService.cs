/*
 * Implements IUploadService without any transfer: it ignores the stream and parameters, waits 100
 * ms, and returns a response whose Status is "1".
 */
using DalnoDex.Core.Clients;
using System;
using System.IO;
using System.Threading.Tasks;

namespace DalnoDex.Core.Services.Administration
{
    public class MockUploadService : IUploadService
    {
        public async Task<UploadResponse> Upload(FileStream stream, Object parameters)
        {
            await Task.Delay(100);

            var response = new UploadResponse()
            {
                Status = "1",
            };
            return response;
        }
    }
}
