using System.Collections.Generic;
using ZenvoTra.Core.Config;
using ZenvoTra.Core.Models;
using ZenvoTra.Modules;

namespace ZenvoTra.Processes
{
    /**
     * 能力推定と、パート内の出題数による次の処理の判定
     **/
    public class EstimateTheta : Process
    {
        /**
         * 実行
         * 
         * @access public
         **/
        public override void Execute()
        {
            ModuleFunctions functions = WfParams.ModuleFunctions;
            CatParams.Result = new Result();
            CatParams.Result.Info = new Dictionary<string, object>();
            // The list for the current part is created when missing, so the part estimate below
            // always has a list to work on, which is empty before the part's first response.
            if (!CatParams.ResponsesByPart.ContainsKey(CatParams.Part))
            {
                CatParams.ResponsesByPart[CatParams.Part] = new List<Response>();
            }

            // Two estimates: Theta uses every response so far, while ThetaByPart uses only this
            // part's responses.
            CatParams.Theta = functions.EstimateTheta(CatParams.Responses);
            CatParams.ThetaByPart[CatParams.Part] = functions.EstimateTheta(CatParams.ResponsesByPart[CatParams.Part]);

            // Main items are given until MaxItemCount is reached, then ft items until
            // MaxFtItemCount, and only then does the part finish.
            if (CatParams.PartUsedList.Count < functions.MaxItemCount())
            {
                CatParams.Result.Next = LibConstants.NextChain;
            }
            else if (CatParams.PartFtUsedList.Count < functions.MaxFtItemCount())
            {
                CatParams.Result.Next = LibConstants.NextChain + LibConstants.NextKeyDelimiter + LibConstants.NextSubFt;
            }
            else
            {
                CatParams.Result.Next = LibConstants.NextChain + LibConstants.NextKeyDelimiter + LibConstants.NextSubPartFinish;
            }
        }
    }
}
