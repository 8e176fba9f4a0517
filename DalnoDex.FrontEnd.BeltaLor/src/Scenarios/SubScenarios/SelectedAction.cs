namespace DalnoDex.FrontEnd.BeltaLor.Scenarios.SubScenarios
{
    /// <summary>
    /// 科目情報画面における選択動作
    /// </summary>
    public enum SelectedAction
    {
        /// <summary>
        /// 前回の続きから開始
        /// </summary>
        Start,

        /// <summary>
        /// Value with no comment, meaning not stated here.
        /// </summary>
        Summary,
    }
}
