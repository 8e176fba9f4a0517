/*
 * Default is the zero value, so an unset field keeps the distributed setting.
 */
namespace DalnoDex.Core.Models.Menu
{
    public enum ImageConfirmStatus
    {
        Default = 0,        //配信からもらってきたもの
        NotUse = 1,        //配信からもらってきたもの
        Use = 2,        //利用する
    }
}
