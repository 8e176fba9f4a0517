/*
 * Holds one item's id, two double parameters defaulting to 0.0, and an unscored value; it is a
 * plain property bag with no validation.
 */
using ZenvoTra.Core.Config;

namespace ZenvoTra.Core.Models
{
    /**
     * アイテム格納クラス
     **/
    public class Item
    {
        private string itemId;
        private double paramA;
        private double paramB;
        /// <summary>
        /// Starts as LibConstants.UnscoreFalse (1); the other defined value is UnscoreTrue (-9),
        /// but any int can be assigned.
        /// </summary>
        private int unscored = LibConstants.UnscoreFalse;

        /**
         * itemIdを返却する
         * 
         * @access public
         * @return itemId
         **/
        public string ItemId
        {
            get { return itemId; }
            set { itemId = value; }
        }

        /**
         * paramAを返却する
         * 
         * @access public
         * @return paramA
         **/
        public double ParamA
        {
            get { return paramA; }
            set { paramA = value; }
        }

        /**
         * paramBを返却する
         * 
         * @access public
         * @return paramB
         **/
        public double ParamB
        {
            get { return paramB; }
            set { paramB = value; }
        }

        /**
         * unscored を返却する
         * 
         * @access public
         * @return unscored
         **/
        public int Unscored
        {
            get { return unscored; }
            set { unscored = value; }
        }
    }
}
