/*
 * Base for every workflow step. ProcessSchema.Construct builds the instance and sets Schema, then
 * WorkFlow sets CatParams and WfParams and calls Run.
 */
using System;
using System.Collections.Generic;

namespace ZenvoTra.Core.Models
{
    /**
     * プロセスの元となるProcessクラス
     **/
    public abstract class Process
    {
        private CatParams catParams;
        private WfParams wfParams;
        private ProcessSchema schema;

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
         * wfParams を返却する
         * 
         * @access public
         * @return wfParams
         **/
        public WfParams WfParams
        {
            get { return wfParams; }
            set { wfParams = value; }
        }

        /**
         * schema を返却する
         * 
         * @access public
         * @return schema
         **/
        public ProcessSchema Schema
        {
            get { return schema; }
            set { schema = value; }
        }

        /**
         * 各プロセスクラスが継承しているメソッド
         * before()の後に実行される。
         * 
         * @access public
         **/
        public abstract void Execute();

        /**
         * CATプロセス実行クラス
         * 
         * @access public
         **/
        public void Run()
        {
            // Before is empty. Execute is timed, and the finally block logs the elapsed
            // milliseconds with the schema class name under type "timeline" and then runs After,
            // so both still happen when Execute throws and the exception then propagates.
            Before();
            DateTime start_d = DateTime.Now;
            try{
                Execute();
            }finally{
                TimeSpan transaction_span = DateTime.Now - start_d;
                Log(null, new List<string>() { "", "", schema.Clazz, transaction_span.TotalMilliseconds.ToString() + " ms" }, "timeline");
                After();
            }
        }

        /**
         * CATプロセス実行の前処理。
         * 
         * @access private
         **/
        private void Before()
        {
        }

        /**
         * CATプロセス実行の後処理。主にはチェイン情報の更新。
         * 
         * @access private
         **/
        private void After()
        {
            // Looks up the whole Result.Next string; when it is absent, TargetProcessId stays as
            // is. A null Next makes ContainsKey throw ArgumentNullException, and a null
            // NextProcesses throws NullReferenceException.
            if (schema.NextProcesses.ContainsKey(catParams.Result.Next))
            {
                catParams.TargetProcessId = schema.NextProcesses[catParams.Result.Next];
            }
        }

        /**
         * ログ出力
         * 
         * @access public
         * @param string $comment
         * @param array $data
         **/
        public void Log(string comment = null, object data = null, string type = null)
        {
            // WfParams must be set because it is dereferenced; only a null Logger is skipped.
            if (this.WfParams.Logger != null)
            {
                this.WfParams.Logger.Log(comment, data, type);
            }            
        }
    }
}
