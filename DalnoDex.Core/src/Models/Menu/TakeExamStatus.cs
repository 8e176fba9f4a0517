namespace DalnoDex.Core.Models.Menu
{
    /// <summary>
    /// Thresholds of ExaminationListItem.TakeExamStatus
    /// </summary>
    public static class TakeExamStatus
    {
        /// <summary>
        /// 採点済み: statuses from here on have finished the exam
        /// </summary>
        public const ExaminationItemStatus Graded = ExaminationItemStatus.Finished;
    }
}
