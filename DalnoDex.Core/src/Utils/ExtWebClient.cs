using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;
using System.Text;

namespace DalnoDex.Core.Utils
{
    /// <summary>
    /// WebClient whose requests go out as a form POST of PostParam (application/x-www-form-urlencoded)
    /// when PostParam is set, and as plain GETs otherwise.
    /// </summary>
    public class ExtWebClient : WebClient
    {
        /// <summary>
        /// Hidden from designer serialization because WebClient is a Component.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public NameValueCollection PostParam { get; set; }

        public ExtWebClient()
        {
            Encoding = Encoding.UTF8;
        }

        /// <summary>
        /// The body is written when each request is created. Every request from this client
        /// therefore posts the same parameters until PostParam is set back to null.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            if (PostParam != null && request is HttpWebRequest httpRequest)
            {
                // Uri.EscapeDataString leaves only ASCII, so ASCII encoding loses nothing.
                // ContentLength must be set before the request stream is opened.
                var body = Encoding.ASCII.GetBytes(ToFormBody(PostParam));
                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/x-www-form-urlencoded";
                httpRequest.ContentLength = body.Length;
                using (var stream = httpRequest.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            return request;
        }

        /// <summary>
        /// A key with several values gives one pair per value, e.g. a=1&amp;a=2. A null key or
        /// value becomes empty.
        /// </summary>
        private static string ToFormBody(NameValueCollection parameters)
        {
            var builder = new StringBuilder();
            foreach (string key in parameters.AllKeys)
            {
                foreach (var value in parameters.GetValues(key) ?? new string[0])
                {
                    if (builder.Length > 0)
                    {
                        builder.Append('&');
                    }
                    builder.Append(Uri.EscapeDataString(key ?? string.Empty)).Append('=').Append(Uri.EscapeDataString(value ?? string.Empty));
                }
            }
            return builder.ToString();
        }
    }
}
