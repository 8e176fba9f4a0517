/*
 * Logic kinds 0 to 3, where Default (0) is the zero value.
 */
namespace DalnoDex.Core.Models.Menu
{
    public enum ExamLogicType
    {
        Default = 0,         //0の場合は配信からもらったものを使用する
        BeltaLorExaminationLogic = 1,
        RestLogic = 2,
        ShortcutStartLogic = 3
    }
}
