/*
 * Holds one exam entry of the menu, plus two small types it uses. ExaminationListItem carries the
 * exam's data from the menu reply and derives the IMenuItem members from it: the name and button
 * text come from ExaminationName, and whether the entry can be clicked comes from TakeExamStatus
 * and ScoreReport. TestSection pairs a header with a list of these items for display.
 */
using System;
using System.Collections.Generic;

namespace DalnoDex.Core.Models.Menu
{
    /// <summary>
    /// One exam of the menu (an entry of examination_list in the /user/menu reply, snake_case keys).
    /// </summary>
    public class ExaminationListItem : IMenuItem
    {
        public string ReservationId { get; set; }
        public string Skill { get; set; }
        public string ExaminationName { get; set; }
        public string Path { get; set; }
        public List<PartItem> PartList { get; set; }
        public ExaminationItemStatus TakeExamStatus { get; set; }

        /// <summary>
        /// JSON text of the saved answers (a DataResponse)
        /// </summary>
        public string Response { get; set; }

        public Dictionary<string, string> FileUrls { get; set; }
        public string ExtSettingFile { get; set; }
        public string ForceTimeUrl { get; set; }
        public int? ForceExamTime { get; set; }
        public DateTime? StartTime { get; set; }
        public int ExamDisplayRate { get; set; }
        public int SuspendCount { get; set; }
        public int StatementCount { get; set; }
        public List<string> ExclusiveList { get; set; }
        public ScoreReportType ScoreReport { get; set; }
        public ExamLogicType ExamLogicType { get; set; }
        /// <summary>
        /// Starts as an empty instance, so RequestType can be read without a null check unless null
        /// is assigned.
        /// </summary>
        public ExamDataDownload ExamDataDownload { get; set; } = new ExamDataDownload();
        public ImageConfirmStatus ImageConfirmStatus { get; set; }
        public bool IsResponseOverride { get; set; }

        /// <summary>
        /// メニューでリセットを表示する
        /// </summary>
        public bool IsResetabled { get; set; }

        /// <summary>
        /// Name and ButtonContent both return ExaminationName, so the menu shows the same text in
        /// both places.
        /// </summary>
        public string Name => ExaminationName;
        /// <summary>
        /// Enabled before and during the exam; after it only when a score report is available. This
        /// relies on the numeric order of ExaminationItemStatus, so any status valued at or above
        /// Finished counts as finished. For example, Finished with ScoreReport not Enable gives
        /// false.
        /// </summary>
        public bool IsEnabled => TakeExamStatus == ExaminationItemStatus.NotStart || TakeExamStatus == ExaminationItemStatus.Starting || (TakeExamStatus >= ExaminationItemStatus.Finished && ScoreReport == ScoreReportType.Enable);
        public string ButtonContent => ExaminationName;
    }

    /// <summary>
    /// exam_data_download of a menu item
    /// </summary>
    public class ExamDataDownload
    {
        public ExamDataDownloadRequestType RequestType { get; set; }
    }

    /// <summary>
    /// A titled group of menu items
    /// </summary>
    public class TestSection
    {
        public string Header { get; }
        public IEnumerable<ExaminationListItem> Items { get; }

        public TestSection(string header, List<ExaminationListItem> items)
        {
            Header = header;
            // Stores the caller's list reference, so later changes to that list show through
            // Items.
            Items = items;
        }
    }
}
