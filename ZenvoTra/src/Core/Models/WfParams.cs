using System;
using System.Collections.Generic;
using ZenvoTra.Modules;

namespace ZenvoTra.Core.Models
{
    /**
     * パラメタ格納クラス
     **/
    public class WfParams
    {
        private ILogger logger;
        private List<string> errors = new List<string>();
        private Dictionary<string, ItemGroup> theItemGroups; //the_item_groups
        private Dictionary<string, ItemGroup> theFtItemGroups; //the_ft_item_groups
        /// <summary>
        /// This is one Random shared by every step of a run. Reusing it avoids the repeated seeds
        /// that come from creating instances in quick succession.
        /// </summary>
        private Random rand;
        private ModuleFunctions moduleFunctions;

        /**
         * logger を返却する
         * 
         * @access public
         * @return logger
         **/
        public ILogger Logger
        {
            get { return logger; }
            set { logger = value; }
        }

        /**
         * errors を返却する
         * 
         * @access public
         * @return errors
         **/
        public List<string> Errors
        {
            get { return errors; }
            set { errors = value; }
        }

        /**
         * the_item_groups を返却する
         * 
         * @access public
         * @return the_item_groups
         **/
        public Dictionary<string, ItemGroup> TheItemGroups
        {
            get { return theItemGroups; }
            set { theItemGroups = value; }
        }

        /**
         * the_ft_item_groups を返却する
         * 
         * @access public
         * @return the_ft_item_groups
         **/
        public Dictionary<string, ItemGroup> TheFtItemGroups
        {
            get { return theFtItemGroups; }
            set { theFtItemGroups = value; }
        }

        /**
         * rand を返却する
         * 
         * @access public
         * @return rand
         **/
        public Random Rand
        {
            get { return rand; }
            set { rand = value; }
        }

        /**
         * moduleFunctions を返却する
         * 
         * @access public
         * @return moduleFunctions
         **/
        public ModuleFunctions ModuleFunctions
        {
            get { return moduleFunctions; }
            set { moduleFunctions = value; }
        }

    }
}
