/*
 * Default is the zero value, so an unset field keeps the distributed setting.
 */
namespace DalnoDex.Core.Models.Setting
{
    public enum UseAnswerTextCopyButton
    {
        Default = 0,    //0の場合は配信からもらったものを使用する
        Use = 1,        //配信からもらってきたものより
        NotUse  = 2,    //優先度高く制御する
    }
}
