/*
 * Keeps library-wide state in static members shared by every WorkFlow in the process. This
 * includes the process schema table loaded by WorkFlow.Initialize and main and fast-test item
 * group tables keyed by an outer string and then a group key. It also holds two bayes values.
 * SortItemGroups marks which groups are fast-test groups.
 */
using System.Collections.Generic;
using ZenvoTra.Core.Config;

namespace ZenvoTra.Core.Models
{
    /**
     * LibParamsクラス
     * 本LIB内部で必要となるパラメタを格納するためのクラス
     **/
    public class LibParams
    {
        /// <summary>
        /// Every static field starts as null or 0.0 until it is assigned.
        /// </summary>
        private static Dictionary<string, Dictionary<string, ItemGroup>> itemGroups; //item_groups
        private static Dictionary<string, Dictionary<string, ItemGroup>> ftItemGroups; //ft_item_groups
        private static double bayesMean; //bayes_mean
        private static double bayesSd; //bayes_sd
        /**
         * Config.LibConstants.ProcessSchemasJson より生成された、初期化されたプロセスのスキーマのインスタンスを返却する。
         * @var ProcessSchema[]
         * 
         **/
        public static Dictionary<int, ProcessSchema> ProcessSchemas;

        /**
         * item_groups を返却する
         * 
         * @access public
         * @return item_groups
         **/
        public static Dictionary<string, Dictionary<string, ItemGroup>> ItemGroups
        {
            get { return itemGroups; }
            set { itemGroups = value; }
        }

        /**
         * ft_item_group を返却する
         * 
         * @access public
         * @return ft_item_group
         **/
        public static Dictionary<string, Dictionary<string, ItemGroup>> FtItemGroups
        {
            get { return ftItemGroups; }
            set { ftItemGroups = value; }
        }

        /**
         * bayes_mean を返却する
         * 
         * @access public
         * @return bayes_mean
         **/
        public static double BayesMean
        {
            get { return bayesMean; }
            set { bayesMean = value; }
        }

        /**
         * bayes_sd を返却する
         * 
         * @access public
         * @return bayes_sd
         **/
        public static double BayesSd
        {
            get { return bayesSd; }
            set { bayesSd = value; }
        }

        /**
         * item_group が属する questionMode の値をセットする
         * 
         * @access public
         **/
        public static void SortItemGroups()
        {

            // Pass one marks every fast-test group ft and collects its key under all outer keys
            // into one list. Pass two marks any main group with a matching key ft whatever its
            // outer key, so "g5" under one outer key in ftItemGroups also flags "g5" under a
            // different outer key in itemGroups. Groups are never reset to main, so repeated calls
            // change nothing further. Both tables must be assigned first, or
            // NullReferenceException is thrown.
            List<string> tmpFtKeyList = new List<string>();
            List<string> tmpKeyList;

            foreach (var testType in new List<string>(ftItemGroups.Keys))
            {
                tmpKeyList = new List<string>(ftItemGroups[testType].Keys);
                tmpFtKeyList.AddRange(tmpKeyList);
                foreach (var key in tmpKeyList)
                {
                    ftItemGroups[testType][key].QuestionMode = LibConstants.QuestionModeFt;
                }
            }

            foreach (var testType in new List<string>(itemGroups.Keys))
            {
                foreach (var key in new List<string>(itemGroups[testType].Keys))
                {
                    if(tmpFtKeyList.Contains(key)){
                        itemGroups[testType][key].QuestionMode = LibConstants.QuestionModeFt;
                        
                    }
                }
            }
        }
    }
}
