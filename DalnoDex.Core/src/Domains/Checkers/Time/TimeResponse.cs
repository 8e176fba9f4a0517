/*
 * JSON shape of the server time reply: ServerTime is the raw time string that HttpTimeGetter
 * parses.
 */
using DalnoDex.Core.Models;

namespace DalnoDex.Core.Domains.Checkers.Time
{
    public class TimeResponse : IResponse
    {
        public string ServerTime;
        public int Status { get; }
    }
}
