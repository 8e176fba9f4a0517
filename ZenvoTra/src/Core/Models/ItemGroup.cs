/*
 * Groups items under an item group id, together with a question mode and a dictionary of Item
 * objects keyed by string.
 */
using System.Collections.Generic;
using ZenvoTra.Core.Config;

namespace ZenvoTra.Core.Models
{
    /**
     * アイテムグループ格納クラス
     **/
    public class ItemGroup
    {
        private string itemGroupId;
        /// <summary>
        /// Starts as main; LibParams.SortItemGroups switches to ft any group whose key also appears
        /// among the fast-test groups.
        /// </summary>
        private string questionMode = LibConstants.QuestionModeMain;
        /// <summary>
        /// Starts empty, and is null only if null is assigned.
        /// </summary>
        private Dictionary<string, Item> items = new Dictionary<string, Item>(); 

        /**
         * itemGroupIdを返却する
         * 
         * @access public
         * @return itemGroupId
         **/
        public string ItemGroupId
        {
            get { return itemGroupId; }
            set { itemGroupId = value; }
        }

        /**
         * questionMode を返却する
         * 
         * @access public
         * @return questionMode
         **/
        public string QuestionMode
        {
            get { return questionMode; }
            set { questionMode = value; }
        }

        /**
         * itemsを返却する
         * 
         * @access public
         * @return items
         **/
        public Dictionary<string, Item> Items
        {
            get { return items; }
            set { items = value; }
        }

    }
}
