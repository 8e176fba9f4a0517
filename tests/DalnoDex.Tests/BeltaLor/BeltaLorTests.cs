using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Index;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Models.UserData;
using DalnoDex.Core.Models.UserResponse;
using DalnoDex.Core.Repositories;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;
using DalnoDex.FrontEnd.BeltaLor.Services;
using DalnoDex.Tests.Server;
using Xunit;

namespace DalnoDex.Tests.BeltaLor
{
    public class BeltaLorTests
    {
        /// <summary>
        /// BeltaLor's own menu service (type=exam) against the server replacement.
        /// </summary>
        [Fact]
        public async Task MenuServiceListsTheUsersExamsWithTheDecryptedCommonKey()
        {
            using var server = new TestServer();

            var menu = await new MenuService(server.Client(), server.Login()).GetMenuAsync();

            Assert.Equal("9f8e7d6c5b4a39281706f5e4d3c2b1a0", menu.CommonKey);
            Assert.Equal("r001", Assert.Single(menu.ExaminationList).ReservationId);
        }

        /// <summary>
        /// The Lorvevik confirmation exam's local files, read as LorvevikExaminationSubScenario
        /// reads them: index and setting with the machine key, the texts from text_ja, the
        /// question file with the menu key, and one choices answer for LorvevikExamViewModel.
        /// </summary>
        [Fact]
        public void LorvevikDataLoadsWithTheMachineKeyAndDefaultTexts()
        {
            DataResponse Read(string name, string key)
            {
                var path = Path.Combine(System.AppContext.BaseDirectory, "Resources", "Lorvevik", name);
                var response = CoreJsonConverter.DeserializeObject<DataResponse>(new FileExaminationRepository(path).Load());
                response.DecryptAndValidate(key);
                return response;
            }

            var index = CoreJsonConverter.DeserializeObject<DataIndex>(Read("data-index", "YOUR_COMMON_KEY").Data);
            var skill = index.Keys.First();
            var setting = CoreJsonConverter.DeserializeObject<DataSetting>(Read("data-setting", "YOUR_COMMON_KEY").Data)[skill]
                .GetSetting(FrontEnd.BeltaLor.Properties.Resources.text_ja);
            var questions = DataParted.Create(Read("1", "menu-key"), skill).Questions.ToList();
            ResponseFactory.CreateResponses(new UserData(), questions);

            Assert.NotNull(setting.Text.dialog["finish"]);
            Assert.NotNull(index[skill].GetItemIndexByStatementId(questions[0].MainStatements[0].StatementId));
            Assert.IsType<ChoicesUserResponse>(questions[0].MainStatements[0].Answers[0].Response);
            // PageControl reads each statement's audio control and lays answers out by direction
            Assert.NotNull(questions[0].MainStatements[0].AudioControl);
            Assert.Equal(AnswerDirectionType.Vertical, questions[0].MainStatements[0].Answers[0].Direction);
        }
    }
}
