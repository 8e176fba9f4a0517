using System.Linq;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Utils.Json;
using Xunit;

namespace DalnoDex.Tests.Core
{
    public class SettingTests
    {
        /// <summary>
        /// The setting is keyed by skill ("R"), and its text block sets only label.time. Every
        /// other label has to come from DefaultText.
        /// </summary>
        private const string DataSettingJson = @"{""R"":{""explain_id"":""x1"",""setting"":{
            ""exam"":{""name"":""Reading"",""mode"":1,""time"":600,""mark_mode"":1,""auto_next"":2,""font_size"":16,""messages"":[]},
            ""finish"":{""notification"":1,""result"":{""messages"":[{""type"":1,""order"":1,""value"":""done""}]}},
            ""text"":{""label"":{""time"":""left <M>""}}}}}";

        private const string DefaultText = @"{""label"":{""time"":""T"",""current_question_index"":""<C>/<T>"",
            ""font_sizes"":{""size12"":""S"",""size14"":""M"",""size16"":""L"",""size18"":""XL"",""size20"":""XXL""}},
            ""button"":{""move_next"":""next""},""statement"":{""statement_header"":{""single"":""Q<Q>""}}}";

        [Fact]
        public void SettingIsBuiltFromDataSettingAndDefaultTexts()
        {
            var skill = CoreJsonConverter.DeserializeObject<DataSetting>(DataSettingJson)["R"];
            var setting = skill.GetSetting(DefaultText);

            Assert.Equal("x1", skill.ExplainId);
            Assert.Equal(600, setting.Exam.TotalLimitTime);
            Assert.True(setting.Exam.IsAutoNext);
            // font_size 16 is the third of the sizes 12 to 20, so the index is 2.
            Assert.Equal(2, setting.Exam.FontSizeIndex);
            Assert.True(setting.Finish.Notification);
            Assert.Equal("done", setting.Finish.Result.Messages.First().Value);
            // Where both sources set a text, the data setting's value wins over the default.
            Assert.Equal("left <M>", setting.Text.label.time);
            Assert.Equal("<C>/<T>", setting.Text.label.current_question_index);
            Assert.Equal(5, setting.Text.label.font_sizes.Count);
            Assert.Equal("next", setting.Text.button.move_next);
            Assert.Equal("Q<Q>", setting.Text.statement.StatementHeader.Single);
            // The data has no pdf block, so the list comes back empty rather than null.
            Assert.Empty(setting.Pdf.PdfList);
        }
    }
}
