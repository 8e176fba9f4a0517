namespace DalnoDex.Core.Models.Menu
{
    public enum ExaminationItemStatus
    {
        Disabled = 0,   // 無効(受験不可)
        NotStart = 1,   // 受験可能
        Starting = 2,   // 受験中
        Finished = 3,   // 受験終了
        Uploaded = 4,   // アップロード済み
    }
}
