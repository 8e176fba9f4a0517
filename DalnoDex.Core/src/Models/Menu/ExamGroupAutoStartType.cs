/*
 * Default is the zero value, so an unset field keeps the distributed setting.
 */
namespace DalnoDex.Core.Models.Menu
{
    public enum ExamGroupAutoStartType
    {
        Default = 0,    //0の場合は配信からもらったものを使用する
        Disable = 1,    //配信からもらってきたものより
        Enable = 2,     //優先度高く制御する
    }
}
