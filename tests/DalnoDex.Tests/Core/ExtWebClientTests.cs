using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DalnoDex.Core.Utils;
using Xunit;

namespace DalnoDex.Tests.Core
{
    public class ExtWebClientTests
    {
        [Fact]
        public async Task PostParamIsSentAsFormPost()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var server = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                var reply = System.Text.Encoding.UTF8.GetBytes(context.Request.HttpMethod + " " + context.Request.ContentType + " " + body);
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            });

            using var client = new ExtWebClient { PostParam = new NameValueCollection { ["user_id"] = "u 1", ["common_key"] = "a&b" } };
            var response = await client.DownloadStringTaskAsync($"http://127.0.0.1:{port}/user/menu");
            await server;

            Assert.Equal("POST application/x-www-form-urlencoded user_id=u%201&common_key=a%26b", response);
        }
    }
}
