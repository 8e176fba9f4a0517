/*
 * Fetches the server's current time over HTTP. It reads a JSON body with a ServerTime string and
 * parses that string exactly with the configured format as UTC.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using DalnoDex.Core.Utils.Json;

namespace DalnoDex.Core.Domains.Checkers.Time
{
    public class HttpTimeGetter : ITimeGetter
    {
        private readonly Uri _uri;
        private readonly string _format;
        /// <summary>
        /// One HttpClient is held per getter and reused for every request it makes.
        /// </summary>
        private readonly HttpClient _client = new HttpClient();

        public HttpTimeGetter(Uri uri, string format)
        {
            _uri = uri;
            _format = format;
        }

        public async Task<DateTime> GetTimeAsync()
        {
            var response = CoreJsonConverter.DeserializeObject<TimeResponse>(await _client.GetStringAsync(_uri));
            // Surrounding whitespace is trimmed first. AssumeUniversal treats the parsed value as
            // UTC, and the format must match the server's string exactly or FormatException is
            // thrown.
            return DateTime.ParseExact(response.ServerTime.Trim(), _format, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
        }
    }
}
