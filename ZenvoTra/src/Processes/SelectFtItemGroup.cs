using System.Collections.Generic;
using ZenvoTra.Core.Config;
using ZenvoTra.Core.Models;

namespace ZenvoTra.Processes
{
    /**
     * 受験済みでない ft のアイテムグループを無作為に次に出題する
     * 残っていなければパートを終了する
     **/
    public class SelectFtItemGroup : Process
    {
        /**
         * 実行
         * 
         * @access public
         **/
        public override void Execute()
        {
            List<ItemGroup> candidates = new List<ItemGroup>();
            // Every ft group of the test type that IsExcluded does not report is a candidate.
            foreach (var itemGroup in LibParams.FtItemGroups[CatParams.TestType].Values)
            {
                if (!CatParams.IsExcluded(itemGroup.ItemGroupId))
                {
                    candidates.Add(itemGroup);
                }
            }
            // With no candidate left, the part finishes even if fewer than MaxFtItemCount ft items
            // were given.
            if (candidates.Count == 0)
            {
                CatParams.Result.Next = LibConstants.NextChain + LibConstants.NextKeyDelimiter + LibConstants.NextSubPartFinish;
                return;
            }

            // Next(n) gives 0 to n-1, so with 3 candidates the index is 0, 1 or 2.
            ItemGroup selected = candidates[WfParams.Rand.Next(candidates.Count)];
            CatParams.QuestionMode = LibConstants.QuestionModeFt;
            // The group is excluded so that later calls do not pick it again.
            CatParams.AddToExclusionList(selected.ItemGroupId);
            CatParams.Result.Status = LibConstants.ResultStatusSuccess;
            CatParams.Result.Info[LibConstants.ResultInfoKeyNextItemGroup] = selected.ItemGroupId;
            CatParams.Result.Info[LibConstants.ResultInfoKeyNextPart] = CatParams.Part;
            CatParams.Result.Next = LibConstants.NextBreak;
        }
    }
}
