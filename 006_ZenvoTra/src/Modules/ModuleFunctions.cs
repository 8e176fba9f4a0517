using ZenvoTra.Core.Models;

namespace ZenvoTra.Modules
{
    /**
     * 各処理が共有する計算関数
     **/
    public class ModuleFunctions
    {
        public CatParams CatParams { get; set; }
    }
}
