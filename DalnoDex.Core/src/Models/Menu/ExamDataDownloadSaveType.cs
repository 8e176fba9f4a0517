/*
 * Default is the zero value, so an unset field keeps the distributed save setting.
 */
namespace DalnoDex.Core.Models.Menu
{
    public enum ExamDataDownloadSaveType
    {
        Default = 0,    //0の場合は配信からもらったものを使用する
        NotSave = 1,    //配信からもらってきたものより
        Manual = 2,     //優先度高く制御する
    }
}
