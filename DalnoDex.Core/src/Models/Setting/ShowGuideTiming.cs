/*
 * Default is the zero value, so an unset field keeps the distributed setting.
 */
namespace DalnoDex.Core.Models.Setting
{
    public enum ShowGuideTiming
    {
        Default = 0,    //0の場合は配信からもらったものを使用する
        Examing = 1,    //表示のタイミング（受験時）
        All = 2,        //表示のタイミング（解答を行っていない状態の挙動）
    }
}
