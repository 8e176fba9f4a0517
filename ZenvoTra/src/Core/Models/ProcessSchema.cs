/*
 * Describes one process step as deserialized from JSON: an id, a class name, a namespace
 * defaulting to ZenvoTra.Processes, and a map from Next strings to the id of the following
 * process.
 */
using System;
using System.Collections.Generic;

namespace ZenvoTra.Core.Models
{
    /**
     * プロセス定義クラス
     **/
    public class ProcessSchema
    {
        private string processesNameSpace = "ZenvoTra.Processes";
        private int processId;
        private string clazz;
        private Dictionary<string, int> nextProcesses;

        /**
         * プロセスIDを返却する
         * 
         * @access public
         * @return process_id
         **/
        public int ProcessId
        {
            get { return processId; }
            set { processId = value; }
        }

        /**
         * プロセスの名前空間を返却する
         * 
         * @access public
         * @return process_name_space
         **/
        public String ProcessesNameSpace
        {
            get { return processesNameSpace; }
            set { processesNameSpace = value; }
        }

        /**
         * プロセスのクラス名を返却する
         * 
         * @access public
         * @return clazz
         **/
        public String Clazz
        {
            get { return clazz; }
            set { clazz = value; }
        }

        /**
         * プロセスごとの次のプロセスの定義リストを返却する
         * 
         * @access public
         * @return next_processes
         **/
        public Dictionary<string, int> NextProcesses
        {
            get { return nextProcesses; }
            set { nextProcesses = value; }
        }

        /**
         * 各プロセスのインスタンスを返却する
         * 
         * @access public
         * @return Process
         **/
        public Process Construct(){
            // Creates a new instance on every call from "namespace.clazz". Type.GetType with such
            // a name searches only the executing assembly and the core library and returns null if
            // nothing matches, which makes CreateInstance throw. The class needs a public
            // parameterless constructor and must derive from Process for the cast to succeed.
            Process instance = (Process)Activator.CreateInstance(Type.GetType(processesNameSpace + "." + clazz));
            instance.Schema = this;
            return instance;
        }
    }
}
