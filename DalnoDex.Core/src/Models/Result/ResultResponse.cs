using System.Collections.Generic;

namespace DalnoDex.Core.Models.Result
{
    /// <summary>
    /// A result report: Type "svg" gives Value as SVG pages, "pdf" gives Bytes.
    /// </summary>
    public class ResultResponse
    {
        public int Status { get; set; }
        public string Type { get; set; }
        public IEnumerable<string> Value { get; set; }
        public byte[] Bytes { get; set; }
    }
}
