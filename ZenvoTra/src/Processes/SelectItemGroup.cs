using ZenvoTra.Core.Config;
using ZenvoTra.Core.Models;

namespace ZenvoTra.Processes
{
    /**
     * theta で情報量が最大のアイテムグループを次に出題する
     **/
    public class SelectItemGroup : Process
    {
        /**
         * 実行
         * 
         * @access public
         **/
        public override void Execute()
        {
            // The mode is set to main before the choice, so it is main on the error path too.
            CatParams.QuestionMode = LibConstants.QuestionModeMain;
            ItemGroup itemGroup = WfParams.ModuleFunctions.SelectItemGroup(LibParams.ItemGroups[CatParams.TestType], CatParams.Theta);
            // With no group returned, the test ends with E001 and no item is given.
            if (itemGroup == null)
            {
                CatParams.Result.Status = LibConstants.ResultStatusError;
                CatParams.Result.Info[LibConstants.ErrorCodeKey] = "E001";
                CatParams.Result.Info[LibConstants.ResultInfoKeyMessage] = LibConstants.ErrorMessages["E001"];
                CatParams.Result.Next = LibConstants.NextFinish;
                return;
            }

            // The chosen group goes into the exclusion list, which FinishPart later moves to
            // PastExclusionList.
            CatParams.AddToExclusionList(itemGroup.ItemGroupId);
            CatParams.Result.Status = LibConstants.ResultStatusSuccess;
            CatParams.Result.Info[LibConstants.ResultInfoKeyNextItemGroup] = itemGroup.ItemGroupId;
            CatParams.Result.Info[LibConstants.ResultInfoKeyNextPart] = CatParams.Part;
            CatParams.Result.Next = LibConstants.NextBreak;
        }
    }
}
