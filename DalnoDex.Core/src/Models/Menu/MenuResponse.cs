using System.Collections.Generic;
using DalnoDex.Core.Clients;

namespace DalnoDex.Core.Models.Menu
{
    /// <summary>
    /// The /user/menu reply (snake_case keys)
    /// </summary>
    public class MenuResponse : ICbtResponse
    {
        public string Status { get; set; }

        /// <summary>
        /// Encrypted with the key the client sent; the services store the decrypted key here.
        /// </summary>
        public string CommonKey { get; set; }

        public string Name { get; set; }
        public string Message { get; set; }
        public string ExaminationHeader { get; set; }
        public List<ExaminationListItem> ExaminationList { get; set; } = new List<ExaminationListItem>();
        public bool ShowFinishCert { get; set; }
        public ExamGroupProperty ExamGroupProperty { get; set; }
        public UserReport UserReport { get; set; }

        /// <summary>
        /// 試験終了時に成績表を表示するか
        /// </summary>
        public bool ShowableScoreReport(ExaminationListItem item)
        {
            return item != null && item.ScoreReport == ScoreReportType.Enable;
        }
    }

    /// <summary>
    /// Reservations taken one after another as a group
    /// </summary>
    public class ExamGroupProperty
    {
        public IEnumerable<string> TargetReservations { get; set; } = new List<string>();
        public ExamGroupAutoStartType AutoStart { get; set; }
        public string FinishCertificateReportName { get; set; }
    }

    public class UserReport
    {
        public int UserReportStatus { get; set; }
        public string UserReportLabel { get; set; }
        public string UserReportButtonLabel { get; set; }
    }
}
