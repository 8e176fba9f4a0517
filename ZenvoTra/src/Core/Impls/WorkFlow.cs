/*
 * Drives one test session. Initialize loads process schemas from an embedded resource into the
 * static LibParams table. Run then repeatedly builds the process for CatParams.TargetProcessId and
 * runs it with the shared CatParams and a fresh WfParams. It stops when the first ">"-separated
 * segment of Result.Next is "break" or "finish".
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using ZenvoTra.Core.Models;
using ZenvoTra.Modules;
using ZenvoTra.Core.Config;

namespace ZenvoTra.Core.Impls
{
    /**
     * ワークフロークラス
     * 
     **/
    public class WorkFlow : IWorkFlow
    {
        private CatParams catParams;
        private WfParams wfParams;
        private ILogger logger;
        private Random rand = new Random();
        private ModuleFunctions moduleFunctions = new ModuleFunctions();

        /**
         * API等の外側から受け取った catParams をセットする
         * 
         * @access public
         **/
        public CatParams CatParams
        {
            get { return catParams; }
            set
            {
                catParams = value;
                // The ModuleFunctions instance is created once per WorkFlow, so reassigning
                // CatParams repoints that same instance.
                moduleFunctions.CatParams = this.catParams;
            }
        }

        /**
         * Logger
         * 
         * @access public
         **/
        public ILogger Logger
        {
            get { return logger; }
            set { logger = value; }
        }

        /**
         * DLL 初期化
         * ライブラリ LIB 内部の基本的な情報を呼び出し時に読み込み保持する
         **/
        public void Initialize()
        {
            var assembly = Assembly.GetExecutingAssembly();
            // The resource base name is the assembly's simple name plus ".Resource1"; GetString
            // throws MissingManifestResourceException if no such resources exist.
            var resName = assembly.GetName().Name + ".Resource1"; 
            var rm = new ResourceManager(resName, assembly);

            var values = JsonConvert.DeserializeObject<List<ProcessSchema>>(rm.GetString(LibConstants.ProcessSchemasJson));
            var processSchemaDic = new Dictionary<int, ProcessSchema>();
            foreach (var instance in values)
            {
                // Add throws ArgumentException on a duplicate ProcessId, so every schema id must
                // be unique.
                processSchemaDic.Add(instance.ProcessId, instance);
            }
            // The table is static and shared by all WorkFlow instances; Run indexes it without a
            // null check, so Initialize must be called first.
            LibParams.ProcessSchemas = processSchemaDic;
        }

        /**
         * ワークフロー実行.
         * 
         * @access public
         **/
        public void Run(){
            wfParams = new WfParams();
            wfParams.Rand = rand;
            wfParams.ModuleFunctions = moduleFunctions;
            if (logger !=null)
            {
                wfParams.Logger = logger;
            }

            if (catParams.TargetProcessId == 0)
            {
                catParams.TargetProcessId = LibConstants.ProcessIdDefault;
            }

            string[] resultNexts;
            do
            {
                // An id with no schema throws KeyNotFoundException. Process.After updates
                // TargetProcessId, and a Next that is not in the schema leaves it unchanged, so
                // the same process runs again.
                Process process = LibParams.ProcessSchemas[catParams.TargetProcessId].Construct();
                process.CatParams = this.catParams;
                process.WfParams = this.wfParams;

                process.Run();

                //処理終了後の遷移先を配列化
                resultNexts = catParams.Result.Next.Split(LibConstants.NextKeyDelimiter.ToCharArray());

                //遷移先がbreakもしくはfinishになったら終了
            } while (resultNexts[0] != LibConstants.NextBreak && resultNexts[0] != LibConstants.NextFinish);
        }

    }
}
