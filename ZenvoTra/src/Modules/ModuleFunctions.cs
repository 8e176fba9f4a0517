using System;
using System.Collections.Generic;
using ZenvoTra.Core.Config;
using ZenvoTra.Core.Models;

namespace ZenvoTra.Modules
{
    /**
     * 各処理が共有する計算関数
     **/
    public class ModuleFunctions
    {
        private CatParams catParams;

        /**
         * catParams を返却する
         * 
         * @access public
         * @return catParams
         **/
        public CatParams CatParams
        {
            get { return catParams; }
            set { catParams = value; }
        }

        /**
         * 正答確率（ロジスティックモデル、尺度因子 D）
         * 
         * @access public
         * @param Item item
         * @param double theta
         * @return double
         **/
        public double Probability(Item item, double theta)
        {
            // This is the logistic model P = 1 / (1 + exp(-D·a·(θ - b))). At θ = b it gives 0.5
            // for any a.
            return 1.0 / (1.0 + Math.Exp(-CustomConstants.D * item.ParamA * (theta - item.ParamB)));
        }

        /**
         * アイテムグループの情報量（各アイテムの情報量の和）
         * 
         * @access public
         * @param ItemGroup itemGroup
         * @param double theta
         * @return double
         **/
        public double Information(ItemGroup itemGroup, double theta)
        {
            double information = 0;
            foreach (var item in itemGroup.Items.Values)
            {
                double p = Probability(item, theta);
                // Each item adds D²·a²·p·(1 - p). At θ = b, p = 0.5, so it adds D²·a²/4.
                information += CustomConstants.D * CustomConstants.D * item.ParamA * item.ParamA * p * (1 - p);
            }
            return information;
        }

        /**
         * 能力推定（正規事前分布つきの事後最大値を二分法で求める）
         * U が UnscoreFalse の回答だけを使う
         * 
         * @access public
         * @param List responses
         * @return double theta
         **/
        public double EstimateTheta(List<Response> responses)
        {
            double mean = CustomConstants.ThetaDefault;
            double sd = CustomConstants.SdDefault;
            // A preset theta takes priority over the configured Bayes prior, which is used only
            // when its sd is positive.
            if (catParams.PresetTheta.HasValue)
            {
                mean = catParams.PresetTheta.Value;
                sd = CustomConstants.SdPreset;
            }
            else if (LibParams.BayesSd > 0)
            {
                mean = LibParams.BayesMean;
                sd = LibParams.BayesSd;
            }

            double left = CustomConstants.BisectionLeft;
            double right = CustomConstants.BisectionRight;
            // The search stops at the loop limit or when the interval is narrower than the
            // threshold. The result always stays within [BisectionLeft, BisectionRight].
            for (int loop = 0; loop < CustomConstants.BisectionLoopLimit && right - left > CustomConstants.BisectionThreshold; loop++)
            {
                double middle = (left + right) / 2;
                // The slope falls as θ rises, so a positive slope means the maximum lies to the
                // right.
                if (Slope(responses, middle, mean, sd) > 0)
                {
                    left = middle;
                }
                else
                {
                    right = middle;
                }
            }
            return (left + right) / 2;
        }

        /**
         * 対数事後密度の theta による微分
         * 
         * @access private
         **/
        private double Slope(List<Response> responses, double theta, double mean, double sd)
        {
            // This is the normal prior's term. With no usable responses it is the only term, and
            // the estimate moves toward the mean.
            double slope = -(theta - mean) / (sd * sd);
            foreach (var response in responses)
            {
                // Only responses whose U equals UnscoreFalse add to the likelihood.
                if (response.U == LibConstants.UnscoreFalse)
                {
                    slope += CustomConstants.D * response.Item.ParamA * (response.N - Probability(response.Item, theta));
                }
            }
            return slope;
        }

        /**
         * 受験済みでない main のアイテムグループから、theta での情報量が最大のものを選ぶ
         * 
         * @access public
         * @param Dictionary itemGroups
         * @param double theta
         * @return ItemGroup 選べるものがなければ null
         **/
        public ItemGroup SelectItemGroup(Dictionary<string, ItemGroup> itemGroups, double theta)
        {
            ItemGroup selected = null;
            // Starting at MinValue lets a group with zero information still be selected. The
            // result is null only when no main, non-excluded group exists.
            double maxInformation = double.MinValue;
            foreach (var itemGroup in itemGroups.Values)
            {
                if (itemGroup.QuestionMode != LibConstants.QuestionModeMain || catParams.IsExcluded(itemGroup.ItemGroupId))
                {
                    continue;
                }
                double information = Information(itemGroup, theta);
                // A strict comparison keeps the first group met on ties, in dictionary enumeration
                // order.
                if (information > maxInformation)
                {
                    maxInformation = information;
                    selected = itemGroup;
                }
            }
            return selected;
        }

        /**
         * 現在のパートの出題数
         * 
         * @access public
         * @return int
         **/
        public int MaxItemCount()
        {
            // MaxFtItemCount uses the same key, so both tables need entries for each test type and
            // Skill + Part.
            return CustomConstants.MaxItemCount[catParams.TestType][catParams.Skill + catParams.Part];
        }

        /**
         * 現在のパートの ft 出題数
         * 
         * @access public
         * @return int
         **/
        public int MaxFtItemCount()
        {
            return CustomConstants.MaxFtItemCount[catParams.TestType][catParams.Skill + catParams.Part];
        }
    }
}
