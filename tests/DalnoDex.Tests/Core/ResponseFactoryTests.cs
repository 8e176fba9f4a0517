using System.Linq;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.UserData;
using DalnoDex.Core.Models.UserResponse;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;
using Xunit;

namespace DalnoDex.Tests.Core
{
    public class ResponseFactoryTests
    {
        /// <summary>
        /// One question with two main statements: s1 has a four-choice answer with choice_shuffle
        /// 1, and s2 has a type 4 answer that the test reads as an input response.
        /// </summary>
        private const string Part = @"{""questions"":[{""order"":1,""main_statements"":[
            {""statement_id"":""s1"",""order"":1,""answers"":[{""type"":1,""order"":1,""choice_shuffle"":1,""choices"":[{""id"":""a""},{""id"":""b""},{""id"":""c""},{""id"":""d""}]}]},
            {""statement_id"":""s2"",""order"":2,""answers"":[{""type"":4,""order"":1}]}]}]}";

        /// <summary>
        /// Each call parses afresh, so the resumed run gets new Question objects and must rebuild
        /// its links from the saved data.
        /// </summary>
        private static System.Collections.Generic.List<Question> Load() =>
            DataParted.Create(new DataResponse { Data = Part }, "g1").Questions.ToList();

        [Fact]
        public void ResponsesAreLinkedToQuestionsAndRestoredOnResume()
        {
            var questions = Load();
            var userData = new UserData();
            ResponseFactory.CreateResponses(userData, questions, false);
            // With 3 as the offset, the two main statements are numbered 4 and 5.
            ResponseFactory.UpdateIndex(questions, 3);
            ResponseFactory.ChoiceShuffle(questions);

            var main = questions[0].MainStatements;
            var choices = (ChoicesAnswer)main[0].Answers[0];
            choices.Choices.First(x => x.Id == "b").Response.Checked = true;
            ((InputUserResponse)main[1].Answers[0].Response).Value = "text";
            // The statement holds the very instance stored in userData, so answers set through the
            // questions are the ones that get serialized.
            Assert.Same(main[0].MainStatementUserResponse, userData.Responses[0]);
            Assert.Equal(new[] { 4, 5 }, main.Select(x => x.TotalMainStatementIndex));
            Assert.True(questions[0].IsAnsweredForAll);

            var resumed = CoreJsonConverter.DeserializeUserData(CoreJsonConverter.SerializeUserData(userData));
            var again = Load();
            // The resumed choice order must equal the shuffled order of the first run, so the
            // saved order is reapplied here rather than drawn again.
            ResponseFactory.CreateResponses(resumed, again);

            var resumedChoices = (ChoicesAnswer)again[0].MainStatements[0].Answers[0];
            // One question gives exactly one QuestionResponses entry after the round trip.
            Assert.Single(resumed.QuestionResponses);
            Assert.True(resumedChoices.Choices.First(x => x.Id == "b").Response.Checked);
            Assert.Equal(choices.Choices.Select(x => x.Id), resumedChoices.Choices.Select(x => x.Id));
            Assert.Equal("text", ((InputUserResponse)again[0].MainStatements[1].Answers[0].Response).Value);
        }

        [Fact]
        public void PartWithoutImagesGivesEveryMainStatementTheGroupId()
        {
            // With no images in the part, the group id passed to Create reaches every main
            // statement.
            Assert.All(Load()[0].MainStatements, x => Assert.Equal("g1", x.GroupStatementId));
        }
    }
}
