using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DalnoDex.Core.Clients;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Models.UserData;
using DalnoDex.Core.Models.UserResponse;
using DalnoDex.Core.Services.Application;
using DalnoDex.Core.Services.Authentication;
using DalnoDex.Core.Services.Examination;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;

namespace DalnoDex.Tests.Server
{
    /// <summary>
    /// The CBT server stand-in on a free port over a fresh copy of data/cbt, with a folder for the
    /// client's own files.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        public const string Mac = "00-11-22-33-44-55";
        public const string MachineKey = "YOUR_COMMON_KEY";

        private readonly CbtServer.Server _server;
        /// <summary>
        /// Each instance gets its own temp folder, so tests running in parallel never share files.
        /// Dispose deletes the folder.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "cbt-test-" + Guid.NewGuid().ToString("N"));

        public string DataDir => Path.Combine(_root, "server");
        public string ClientDir => Path.Combine(_root, "client");
        public string BaseUrl => _server.BaseUrl;

        public TestServer()
        {
            var source = Path.Combine(AppContext.BaseDirectory, "data", "cbt");
            // The data is copied fresh every time because the server writes received notices, logs
            // and resets into it.
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(DataDir, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            Directory.CreateDirectory(ClientDir);
            // Port 0 lets the OS pick a free port. The probe is stopped so the server can bind
            // that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = CbtServer.Server.Start(port, DataDir);
            // CbtException texts come from the program's resources.
            ResourceService.LoadResouces(typeof(object));
        }

        public RemoteCbtClient Client() => new RemoteCbtClient(Mac, BaseUrl);

        public User Login(string loginId = "student1", string password = "pass1") =>
            new RemoteAuthenticationService(BaseUrl, Mac).AuthenticateUser(loginId, password);

        public MenuResponse Menu(User user) => new MenuService(user, Mac, BaseUrl).GetMenu();

        /// <summary>
        /// Takes the reservation as the clients do: its parts downloaded, the responses linked to
        /// the questions, each main statement answered in turn (a choice id or a text), the response
        /// file saved with the file key and sent as the finish notice.
        /// </summary>
        public async Task Finish(ExaminationListItem item, string commonKey, string fileKey, IReservationNotificationService notifier, params string[] answers)
        {
            var download = Client().Reservations(item).CbtDownload(MachineKey, commonKey);
            var questions = new List<Question>();
            foreach (var id in item.PartList.SelectMany(part => part.GroupStatementId))
            {
                questions.AddRange((await download.DataPartedAsync(id)).Questions);
            }
            var userData = new UserData();
            ResponseFactory.CreateResponses(userData, questions, false);
            // Zip pairs main statements with answers in order and stops at the shorter list.
            // Single() throws unless a statement has exactly one answer.
            foreach (var (answer, given) in questions.SelectMany(question => question.MainStatements).Select(main => main.Answers.Single()).Zip(answers))
            {
                if (answer is ChoicesAnswer choices)
                {
                    // Single() throws if the given id is not one of the choices.
                    choices.Choices.Single(choice => choice.Id == given).Response.Checked = true;
                }
                else
                {
                    ((InputUserResponse)answer.Response).Value = given;
                }
            }
            var path = Path.Combine(ClientDir, item.ReservationId + ".json");
            // The file is encrypted with fileKey, which must be the key the notifier decrypts
            // with.
            FileUtil.WriteAllText(path, CoreJsonConverter.SerializeObject(new UserAggregateData { ReservationId = item.ReservationId, UserDataList = new() { userData } }), fileKey);
            await notifier.NotifyFinishAsync(path);
        }

        public string Data(params string[] parts) => Path.Combine(new[] { DataDir }.Concat(parts).ToArray());

        public string Received(params string[] parts) => File.ReadAllText(Data(new[] { "received" }.Concat(parts).ToArray()));

        public void Dispose()
        {
            // The server is stopped before the delete so none of its files are still open.
            _server.Stop();
            Directory.Delete(_root, true);
        }
    }
}
