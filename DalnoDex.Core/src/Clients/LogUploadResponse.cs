/*
 * Reply to a log upload; only the status string is read.
 */
using DalnoDex.Core.Models;

namespace DalnoDex.Core.Clients
{
    public class LogUploadResponse : ICbtResponse
    {
        public string Status { get; set; }
    }
}
