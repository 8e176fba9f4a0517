/*
 * Default is the zero value, so an unset field keeps the distributed download setting.
 */
namespace DalnoDex.Core.Models.Menu
{
    public enum ExamDataDownloadRequestType
    {
        Default = 0,                    //0の場合は配信からもらったものを使用する
        NotDownload = 1,                //配信からもらってきたものより
        DownloadBeforeExamination = 2,  //優先度高く制御する
    }
}
