/*
 * Holds one response's payload fields and flags, which the extension methods decrypt, decompress
 * and check against the data hash in place.
 */
using System;

namespace DalnoDex.Core.Utils
{
    public class DataResponse : IDataResponse
    {
        public String Data { get; set; }
        public String DataHash { get; set; }
        public Int32 Encrypted { get; set; }
        public Int32 Nohash { get; set; }
        public String Images { get; set; }
        public String Sounds { get; set; }
        public String Compression { get; set; }
    }
}
