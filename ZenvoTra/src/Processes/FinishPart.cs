using System.Collections.Generic;
using ZenvoTra.Core.Config;
using ZenvoTra.Core.Models;

namespace ZenvoTra.Processes
{
    /**
     * パートを終了し、SkillsParts の順で次のパートに進む
     * 次のパートがなければスキルを終了する
     **/
    public class FinishPart : Process
    {
        /**
         * 実行
         * 
         * @access public
         **/
        public override void Execute()
        {
            List<string> parts = LibConstants.SkillsParts[CatParams.TestType + CatParams.Skill];
            // IndexOf gives -1 when the part is not in the list, so nextIndex becomes 0 and the
            // first part follows.
            int nextIndex = parts.IndexOf(CatParams.Part) + 1;

            // This part's exclusions are kept in PastExclusionList before the per-part lists are
            // cleared, so the next part's counts start at zero.
            CatParams.PastExclusionList.AddRange(CatParams.ExclusionList);
            CatParams.ExclusionList.Clear();
            CatParams.PartUsedList.Clear();
            CatParams.PartTimeOverUsedList.Clear();
            CatParams.PartFtUsedList.Clear();
            // SelectFtItemGroup may have left the mode at ft, so the next part starts in main
            // mode.
            CatParams.QuestionMode = LibConstants.QuestionModeMain;
            CatParams.Result.Status = LibConstants.ResultStatusSuccess;

            // After the last part, NextPart is null and the skill finishes.
            if (nextIndex < parts.Count)
            {
                CatParams.Part = parts[nextIndex];
                CatParams.Result.Info[LibConstants.ResultInfoKeyNextPart] = CatParams.Part;
                CatParams.Result.Next = LibConstants.NextBreak + LibConstants.NextKeyDelimiter + LibConstants.NextSubPartFinish;
            }
            else
            {
                CatParams.Result.Info[LibConstants.ResultInfoKeyNextPart] = null;
                CatParams.Result.Next = LibConstants.NextFinish + LibConstants.NextKeyDelimiter + LibConstants.NextSubSkillFinish;
            }
        }
    }
}
