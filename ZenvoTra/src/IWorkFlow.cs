/*
 * Declares the workflow contract that WorkFlow implements: set CatParams and an optional Logger,
 * call Initialize, then Run.
 */
using ZenvoTra.Core.Models;

namespace ZenvoTra
{
    public interface IWorkFlow
    {

        /**
         * CatParams
         *
         **/
        CatParams CatParams { get; set; }

        /**
         * Logger
         *
         **/
        ILogger Logger { get; set; }

        /**
         * workflow実行
         *
         **/
        void Run();

        /**
         * Initialize
         *
         **/
        void Initialize();
    }

}
