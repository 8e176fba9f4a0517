using System.Linq;
using DalnoDex.Core.Clients;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Utils.Json;
using Xunit;

namespace DalnoDex.Tests.Core
{
    public class MenuResponseTests
    {
        [Fact]
        public void MenuJsonIsReadIntoMenuResponse()
        {
            // Numeric codes map to enums: auto_start 2 is Enable, take_exam_status 1 is NotStart,
            // exam_logic_type 2 is RestLogic and request_type 2 is DownloadBeforeExamination. The
            // status arrives as the string "1".
            var json = @"{""status"":""1"",""name"":""Taro"",""examination_header"":""Exams"",
                ""exam_group_property"":{""target_reservations"":[""r1""],""auto_start"":2},
                ""user_report"":{""user_report_status"":1,""user_report_label"":""Report""},
                ""examination_list"":[{""reservation_id"":""r1"",""skill"":""R"",""examination_name"":""Reading"",""path"":""p/1"",
                    ""part_list"":[{""part"":""R"",""group_statement_id"":[""g1"",""g2""]}],""take_exam_status"":1,""score_report"":1,
                    ""exam_logic_type"":2,""file_urls"":{""data-index"":""http://h/i""},""exam_data_download"":{""request_type"":2},
                    ""force_exam_time"":null,""response"":""{\""data\"":\""x\""}""}]}";
            var menu = CoreJsonConverter.DeserializeObject<MenuResponse>(json);
            var item = menu.ExaminationList.Single();

            Assert.True(menu.IsSuccess());
            Assert.Equal(ExamGroupAutoStartType.Enable, menu.ExamGroupProperty.AutoStart);
            Assert.Contains("r1", menu.ExamGroupProperty.TargetReservations);
            Assert.Equal("Report", menu.UserReport.UserReportLabel);
            Assert.Equal(new[] { "g1", "g2" }, item.PartList.Single().GroupStatementId);
            Assert.Equal(ExaminationItemStatus.NotStart, item.TakeExamStatus);
            Assert.Equal(ExamLogicType.RestLogic, item.ExamLogicType);
            Assert.Equal(ExamDataDownloadRequestType.DownloadBeforeExamination, item.ExamDataDownload.RequestType);
            Assert.Equal("http://h/i", item.FileUrls["data-index"]);
            // An explicit null must stay null instead of taking a default.
            Assert.Null(item.ForceExamTime);
            Assert.True(item.IsEnabled);
            // This holds with score_report 1 on an item whose take_exam_status is 1.
            Assert.True(menu.ShowableScoreReport(item));
        }
    }
}
