namespace ZenvoTra.Core.Models
{
    /**
     * レスポンス格納クラス
     **/
    public class Response
    {
        private string itemId;
        private string itemGroupId;
        /// <summary>
        /// Per the property comment: 1 for a correct answer and 0 for a wrong one.
        /// </summary>
        private int n;
        /// <summary>
        /// Per the property comment, this is -9 (UnscoreTrue) for unscored answers and 1
        /// (UnscoreFalse) otherwise.
        /// </summary>
        private int u;
        private Item item;

        /**
         * itemId を返却する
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
         * itemGroupId を返却する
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
         * クライアント環境で判定した解答が正解なら1、不正解なら0を表します。
         * 情報項目を再出題して解答してしまった場合などはこの値が不正解であっても、U＝-９にしてください。
         * 
         * @access public
         * @return N
         **/
        public int N
        {
            get { return n; }
            set { n = value; }
        }

        /**
         * UNSCOREDの略。
         * ０～３秒以内の回答（不正解の判定でもU＝-９固定）や、
         * 情報項目の再出題，ファストテストの確認問題といった処理が、優先される状況にかかわらず
         * CAT問題出題結果となった場合はU＝-9，上記と異なる常規の場合は U＝1 であり、
         * この値は数値テーブルの「unscored」という項目に保存される。
         **/
        public int U
        {
            get { return u; }
            set { u = value; }
        }

        /**
         * 回答したアイテムのインスタンスを返却する
         * 
         * @access public
         * @return item
         **/
        public Item Item
        {
            get { return item; }
            set { item = value; }
        }

    }
}
