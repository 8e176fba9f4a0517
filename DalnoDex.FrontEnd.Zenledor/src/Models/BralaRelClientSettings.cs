/*
 * Creates a settings file on first run with master mode on and a fixed API base URL. An existing
 * file is left as it is, but FilePath is always recorded first.
 */
using DalnoDex.Core.Utils;

namespace DalnoDex.FrontEnd.Zenledor.Models
{
    public class BralaRelClientSettings : Core.Models.ClientSettings
    {
        /// <summary>
        /// 初期化
        /// </summary>
        public static void CreateIfNotExists(string filePath)
        {
            FilePath = filePath;

            if (FileUtil.Exists(FilePath))
            {
                return;
            }

            Default = new BralaRelClientSettings
            {
                MasterMode = true,
                MasterBaseUrl = "https://service.example/engine/api"
            };

            Save();
        }
    }
}
