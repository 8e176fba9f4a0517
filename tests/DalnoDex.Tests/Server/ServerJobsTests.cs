using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalnoDex.Core.Clients;
using DalnoDex.Core.Domains.Checkers;
using DalnoDex.Core.Domains.Checkers.Time;
using DalnoDex.Core.Domains.Data;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Index;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Models.UserData;
using DalnoDex.Core.Repositories;
using DalnoDex.Core.Services.Administration;
using DalnoDex.Core.Services.Authentication;
using DalnoDex.Core.Services.Examination;
using DalnoDex.Core.Services.Login;
using DalnoDex.Core.Services.Media;
using DalnoDex.Core.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DalnoDex.Tests.Server
{
    /// <summary>Each job that reaches the CBT server, through the programs' own classes, against the stand-in.</summary>
    public class ServerJobsTests
    {
        [Fact]
        public async Task LoginServiceLogsInAndAWrongPasswordShowsTheServersMessage()
        {
            using var server = new TestServer();
            var login = new LoginService(server.Client());

            var response = await login.LoginAsync("student1", "pass1", "machine");
            // CheckErrorMessage turns a refusal into the server's own message, as the second login
            // below shows.
            response.CheckErrorMessage();
            response.EnsureSuccessStatusCode();
            var user = response.ToUser();
            Assert.Equal("u001", user.UserId);
            Assert.False(string.IsNullOrEmpty(user.SessionId));

            var refused = await login.LoginAsync("student1", "wrong", "machine");
            // A refused login returns a response object. The exception only comes from
            // CheckErrorMessage.
            var error = Assert.Throws<CbtCustomMessageException>(() => refused.CheckErrorMessage());
            Assert.Equal("Login ID or password is incorrect.", error.ErrorMessageJa);
        }

        [Fact]
        public void RemoteAuthenticationChecksThePassword()
        {
            using var server = new TestServer();
            var authentication = new RemoteAuthenticationService(server.BaseUrl, TestServer.Mac);

            // The id is padded with spaces and still authenticates.
            Assert.Equal("u001", authentication.AuthenticateUser(" student1 ", "pass1").UserId);
            // A wrong password gives null, not an exception.
            Assert.Null(authentication.AuthenticateUser("student1", "wrong"));
        }

        [Fact]
        public void MenuServiceListsTheUsersReservationsAndDecryptsTheCommonKey()
        {
            using var server = new TestServer();

            var menu = server.Menu(server.Login());

            // This is the common key after decryption. The download, notification and report calls
            // below depend on it.
            Assert.Equal("9f8e7d6c5b4a39281706f5e4d3c2b1a0", menu.CommonKey);
            var item = Assert.Single(menu.ExaminationList);
            Assert.Equal("r001", item.ReservationId);
            Assert.Equal("exam1", item.Path);
            Assert.Equal(new[] { "gs1" }, item.PartList.Single().GroupStatementId);
            Assert.Equal(ExaminationItemStatus.NotStart, item.TakeExamStatus);
            // student2 has no reservation, so the list is empty rather than null.
            Assert.Empty(server.Menu(server.Login("student2", "pass2")).ExaminationList);
        }

        [Fact]
        public async Task VersionCheckOffersTheNewerInstallerAndUpdateAppDownloadsIt()
        {
            using var server = new TestServer();
            var apps = server.Client().Apps;

            var response = await apps.CheckVersionAsync(new { product_name = "BeltaLor", version = "1.0.0.0", machine_name = "pc" });
            response.EnsureSuccessStatusCode();
            var path = Path.Combine(server.ClientDir, response.Filename);
            using (var stream = File.OpenWrite(path))
            {
                // The installer URL arrives encrypted and has to be decrypted with the update URL
                // key before the download.
                await apps.UpdateAppAsync(stream, AesUtil.Decrypt(response.Url, "YOUR_UPDATE_URL_KEY"));
            }
            Assert.Equal(File.ReadAllBytes(server.Data("update", "BeltaLorSetup.cmd")), File.ReadAllBytes(path));

            var current = await apps.CheckVersionAsync(new { product_name = "BeltaLor", version = "9.0.0.0", machine_name = "pc" });
            // A version above the server's installer gets no URL, meaning there is nothing to
            // update.
            Assert.True(string.IsNullOrEmpty(current.Url));
        }

        [Fact]
        public async Task MachineValidationReachesTheServerAndReadsItsTime()
        {
            using var server = new TestServer();
            var network = new NetworkReachabilityChecker(new Uri(server.BaseUrl), 120);

            await network.CheckAsync();
            var time = await new HttpTimeGetter(new Uri(server.BaseUrl + "/app/server_time"), "yyyy-MM-ddTHH:mm:ssZ").GetTimeAsync();

            Assert.True(network.Result);
            // Duration() allows up to one minute of drift in either direction between the server
            // clock and this machine.
            Assert.InRange((time.ToUniversalTime() - DateTime.UtcNow).Duration(), TimeSpan.Zero, TimeSpan.FromMinutes(1));
        }

        [Fact]
        public async Task CbtDownloadReadsTheIndexTheSettingAndAPartAndResponsesLinkToIt()
        {
            using var server = new TestServer();
            var menu = server.Menu(server.Login());
            // The download needs both keys: the machine key and the common key from the menu.
            var download = server.Client().Reservations(menu.ExaminationList[0]).CbtDownload(TestServer.MachineKey, menu.CommonKey);

            var index = await download.DataIndexAsync();
            var setting = await download.DataSettingAsync();
            var questions = (await download.DataPartedAsync("gs1")).Questions.ToList();
            var userData = new UserData();
            // Responses must be created and linked before the index is updated from the count on
            // start. The asserts on TotalMainStatementIndex and MainStatementUserResponse depend
            // on both steps.
            ResponseFactory.CreateResponses(userData, questions, false);
            ResponseFactory.UpdateIndex(questions, userData.StatementCountOnStart);

            // s2 belongs to gs1 and is unscored.
            Assert.Equal("gs1", index["reading"].GetGroupStatementIdByStatementId("s2"));
            Assert.Equal(UnscoreFlagType.Unscored, index["reading"].GetItemIndexByStatementId("s2").UnscoreFlag);
            Assert.Equal(600, new ExamSetting(setting["reading"].Setting["exam"]).TotalLimitTime);
            Assert.Equal(2, questions.Count);
            var first = questions[0].MainStatements.Single();
            Assert.Equal("gs1", first.GroupStatementId);
            Assert.Equal(new[] { "2 + 3 = ?", "iVBORw0KGgoAAAANSUhEUgAAAHgAAAAoCAYAAAA16j4lAAAAWElEQVR42u3RQREAAAjDsPlXNWegAy6PGmjSdvS3mABYgAVYgAVYgAUYsAALsAALsAALMGABFmABFmABFmABBizAAizAAizAAgxYgAVYgAVYgAUYsADrZguTL+DF8tSiLQAAAABJRU5ErkJggg==" }, first.Statements.Select(s => s.Value));
            Assert.Equal("c1", ((ChoicesAnswer)first.Answers.Single()).RightAnswerId);
            var second = questions[1].MainStatements.Single();
            Assert.Equal(new[] { Sound(server, "s2") }, second.SoundData);
            // the listening question's clip is Ogg Vorbis that SoundControl's "L" path decodes
            using (var clip = new NAudio.Vorbis.VorbisWaveReader(new MemoryStream(Convert.FromBase64String(second.SoundData[0]))))
                Assert.True(clip.TotalTime > TimeSpan.FromSeconds(1));
            // The index runs across questions from 1. With one main statement per question, the
            // second one gets 2.
            Assert.Equal(2, second.TotalMainStatementIndex);
            // The statement holds the very response object kept in userData, not a copy.
            Assert.Same(userData.Responses[1], second.MainStatementUserResponse);
            Assert.NotNull(first.Answers.Single().Response);
        }

        [Fact]
        public async Task BulkPartedLoaderReadsAPartThroughDownloadService()
        {
            using var server = new TestServer();
            var menu = server.Menu(server.Login());
            var item = menu.ExaminationList[0];
            var downloadService = new DownloadService(server.BaseUrl, server.ClientDir, TestServer.Mac, "/reservation/cbt_download", TestServer.MachineKey);
            // There is one repository per group statement id, each at "exam1/<id>".
            var repositories = item.PartList[0].GroupStatementId
                .Select(id => (IExaminationRepository)new RemoteExaminationRepository(item.Path + "/" + id, downloadService)).ToList();

            var questions = await new BulkPartedLoader(null, menu.CommonKey).LoadQuestions(repositories);

            Assert.Equal(2, questions.Count);
            Assert.Equal("iVBORw0KGgoAAAANSUhEUgAAAHgAAAAoCAYAAAA16j4lAAAAWElEQVR42u3RQREAAAjDsPlXNWegAy6PGmjSdvS3mABYgAVYgAVYgAUYsAALsAALsAALMGABFmABFmABFmABBizAAizAAizAAgxYgAVYgAVYgAUYsADrZguTL+DF8tSiLQAAAABJRU5ErkJggg==", questions[0].MainStatements.Single().Statements.Last().Value);
            Assert.Equal(new[] { Sound(server, "s2") }, questions[1].MainStatements.Single().SoundData);
        }

        /// <summary>The base64 clip of the exam data's gs1.sounds for a statement.</summary>
        private static string Sound(TestServer server, string statementId) =>
            (string)JObject.Parse(File.ReadAllText(server.Data("exams", "exam1", "gs1.sounds")))[statementId][0];

        [Fact]
        public async Task DataSettingServiceReadsThePartsSettingThroughDownloadService()
        {
            using var server = new TestServer();
            // student3's reservation has its own part setting, which holds the Japanese finish
            // message.
            var item = server.Menu(server.Login("student3", "pass3")).ExaminationList[0];
            var downloadService = new DownloadService(server.BaseUrl, server.ClientDir, TestServer.Mac, "/reservation/cbt_download", TestServer.MachineKey);
            var repository = new RemoteExaminationRepository(item.Path + "/data-setting", downloadService);

            // The default text given here covers only button.move_next, which is enough for the
            // last assert.
            var setting = await new DataSettingService(repository, item.PartList[0].Part, TestServer.MachineKey).FetchSettingAsync("{\"button\":{\"move_next\":\"next\"}}");

            Assert.Equal(600, setting.Exam.TotalLimitTime);
            Assert.Equal("おつかれさまでした。", setting.Finish.Result.Messages.First().Value);
            Assert.Equal("next", setting.Text.button.move_next);
        }

        [Fact]
        public void ReservationNotificationsSendTheResponseFileAndMoveTheStatus()
        {
            using var server = new TestServer();
            var user = server.Login();
            var menu = server.Menu(user);
            var answers = "{\"answers\":[\"c1\"]}";
            var responsePath = Path.Combine(server.ClientDir, "r001.json");
            // This service reads the response file with the common key. The regular service below
            // uses the machine key instead.
            File.WriteAllText(responsePath, AesUtil.CreateEntryptedJson(answers, menu.CommonKey));
            var notifier = new ReservationNotificationService(server.BaseUrl, user, TestServer.Mac, "r001", menu.CommonKey);

            notifier.NotifyStart(responsePath);
            // The start notice moves the reservation to Starting, and the finish notice moves it
            // to Finished.
            Assert.Equal(ExaminationItemStatus.Starting, server.Menu(user).ExaminationList[0].TakeExamStatus);
            notifier.NotifyFinish(responsePath);

            Assert.Equal(ExaminationItemStatus.Finished, server.Menu(user).ExaminationList[0].TakeExamStatus);
            // Notices are stored in the order received, so the finish is the second one, "002".
            var notice = JObject.Parse(server.Received("notifications", "r001", "002-finish.json"));
            // The server gets the answers decrypted, together with the file name.
            Assert.Equal(answers, (string)notice["response"]);
            Assert.Equal("r001.json", (string)notice["file"]);
        }

        [Fact]
        public async Task RegularNotificationSendsTheDecryptedResponseFile()
        {
            using var server = new TestServer();
            var client = server.Client();
            var user = (await new LoginService(client).LoginAsync("student1", "pass1", "machine")).ToUser();
            var item = server.Menu(user).ExaminationList[0];
            var answers = "{\"answers\":[\"c2\"]}";
            var responsePath = Path.Combine(server.ClientDir, "r001.json");
            // The regular service expects the file encrypted with the machine key.
            File.WriteAllText(responsePath, AesUtil.CreateEntryptedJson(answers, TestServer.MachineKey));

            await new RegularReservationNotificationService(client.Reservations(item), user, TestServer.MachineKey).NotifyStartAsync(responsePath);

            // This is the first notice for r001, hence "001-start".
            Assert.Equal(answers, (string)JObject.Parse(server.Received("notifications", "r001", "001-start.json"))["response"]);
        }

        [Fact]
        public async Task FinishReadsTheRatingOfTheAnswersAndUploadsTheLog()
        {
            using var server = new TestServer();
            var client = server.Client();
            var user = server.Login();
            var menu = server.Menu(user);
            var item = menu.ExaminationList[0];
            var logPath = Path.Combine(server.ClientDir, "app.log");
            File.WriteAllText(logPath, "exam finished");

            // s1 right (c1), s2 wrong (c3); the pass mark is 2
            await server.Finish(item, menu.CommonKey, TestServer.MachineKey, new RegularReservationNotificationService(client.Reservations(item), user, TestServer.MachineKey), "c1", "c3");
            var rating = await client.Reservations(item).RatingAsync<ReservationRatingResponse>(new { macAddressOnly = "1" });
            await client.Apps.LogUploadAsync(logPath, user);
            // Only this second upload's result is asserted. The log ends up under the user's id.
            var uploaded = await new LogUploadService(server.BaseUrl, TestServer.Mac).UploadLogAsync(logPath, user);

            rating.EnsureSuccessStatusCode();
            // One right answer out of two gives a score of "1", below the pass mark of 2.
            Assert.Equal("1", rating.Score);
            Assert.Equal(PassingStatus.NotPassing, rating.PassingStatus);
            Assert.Equal("Well done.", rating.Messages.Single().Value);
            Assert.True(uploaded);
            Assert.Equal("exam finished", server.Received("logs", "u001", "app.log"));
        }

        [Fact]
        public async Task MasterServiceReadsTheResultOfTheAnswersAndResetsTheReservation()
        {
            using var server = new TestServer();
            var user = server.Login("student3", "pass3");
            var menu = server.Menu(user);
            var master = new MasterService(TestServer.Mac, user, server.BaseUrl);

            // Both questions here take text answers, and the file key is the common key.
            await server.Finish(menu.ExaminationList[0], menu.CommonKey, menu.CommonKey, new ReservationNotificationService(server.BaseUrl, user, TestServer.Mac, "r002", menu.CommonKey), "7", "ねこ");
            var result = master.GetResult("r002", "YOUR_SUMMARY_COMMON_KEY");
            var reset = await master.ResetAsync("r002");

            // Both text answers are right, hence 2 / 2.
            Assert.Contains(">こくご 2 / 2<", result.Value.Single());
            Assert.True(reset);
            Assert.Equal("u003", (string)JObject.Parse(server.Received("resets", "r002.json"))["user_id"]);
        }

        [Fact]
        public async Task ReportsComeAsSvgPagesEncryptedWithTheMachineKey()
        {
            using var server = new TestServer();
            var user = server.Login();
            var menu = server.Menu(user);
            var item = menu.ExaminationList[0];

            // c4 is the right choice for s2, so the summary reads 2 / 2.
            await server.Finish(item, menu.CommonKey, menu.CommonKey, new ReservationNotificationService(server.BaseUrl, user, TestServer.Mac, "r001", menu.CommonKey), "c1", "c4");
            var summary = await server.Client().Masters(user, item).GetSummary(new { });
            // The certificate is not tied to a reservation, so no item is passed.
            var certificate = await server.Client().Masters(user, null).GetFinishCertificateReport(new { });

            Assert.Equal("svg", summary.Type);
            // This literal has the same value as TestServer.MachineKey.
            Assert.Contains(">Reading 2 / 2<", AesUtil.Decrypt(summary.Value, "YOUR_COMMON_KEY"));
            Assert.Contains("certificate", AesUtil.Decrypt(certificate.Value, "YOUR_COMMON_KEY"));
        }

        [Fact]
        public async Task MediaServiceDownloadsTheListedMedia()
        {
            using var server = new TestServer();
            var media = new MediaService(server.BaseUrl, TestServer.Mac);
            var item = Assert.Single(media.CheckVersion().Medias);
            var path = Path.Combine(server.ClientDir, "Media", item.Name);

            await media.CheckAndDownload(item, path, null);

            Assert.Equal(File.ReadAllBytes(server.Data("media", "explanation.mp4")), File.ReadAllBytes(path));
        }

        [Fact]
        public async Task ExamDataListsAndDownloadsTheReservationsFile()
        {
            using var server = new TestServer();
            var user = server.Login();
            var examData = server.Client().ExamData(server.Menu(user).ExaminationList[0], user);

            var file = (await examData.CheckVersionAsync<ExamDataCheckVersionResponse>(new { })).Files.First();
            var download = await examData.DownloadAsync<ExamDataDownloadResponse>(new { code = file.Code, name = file.Name });

            // contents is the file's bytes in base64.
            Assert.Equal("score,80\n", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(download.contents)));
        }

        [Fact]
        public async Task StandaloneAppListClientDecryptsTheServersList()
        {
            using var server = new TestServer();

            var list = await new StandaloneAppListClient(server.Client()).GetListAsync();

            var app = Assert.Single(list.Apps);
            Assert.Equal("hello", app.AppName);
            // "local" is the key id that the manifest validator is built with in the standalone
            // app tests.
            Assert.Equal("local", app.KeyId);
            Assert.StartsWith(server.BaseUrl, app.DownloadUrl);
        }
    }
}
