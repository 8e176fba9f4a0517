/*
 * Carries a process's outcome as Status, Next and an Info dictionary, all null until set. Next
 * must be set by each process, because Process.After looks it up and WorkFlow.Run splits it on
 * ">".
 */
using System;
using System.Collections.Generic;

namespace ZenvoTra.Core.Models
{
    /**
     * 結果を格納するResultクラス
     **/
    public class Result
    {
        private string status;
        private string next;
        private Dictionary<string, Object> info;

        /**
         * ステータスを返却する
         * 
         * @access public
         * @return status
         **/
        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        /**
         * リンクを返却する
         * 
         * @access public
         * @return next
         **/
        public string Next
        {
            get { return next; }
            set { next = value; }
        }

        /**
         * infoを返却する
         * 
         * @access public
         * @return info
         **/
        public Dictionary<string, Object> Info
        {
            get { return info; }
            set { info = value; }
        }
    }
}
