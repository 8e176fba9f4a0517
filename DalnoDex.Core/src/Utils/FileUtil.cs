using System.IO;
using System.Text;

namespace DalnoDex.Core.Utils
{
    /// <summary>
    /// File access for settings, user data and downloads. Writes create the folder first.
    /// </summary>
    public static class FileUtil
    {
        public static bool Exists(string path)
        {
            return File.Exists(path);
        }

        public static string ReadAllText(string path)
        {
            return File.ReadAllText(path, Encoding.UTF8);
        }

        public static byte[] ReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        public static void WriteAllText(string path, string text)
        {
            CreateParentDirectory(path);
            File.WriteAllText(path, text, new UTF8Encoding(false));
        }

        /// <summary>
        /// With a key the text is written as the encrypted envelope {data, hash, data_hash, encrypted:1}
        /// that UserAggregateService and LocalUserResponse read back; without one it is written as is.
        /// </summary>
        public static void WriteAllText(string path, string text, string commonKey)
        {
            WriteAllText(path, commonKey == null ? text : AesUtil.CreateEntryptedJson(text, commonKey));
        }

        public static void WriteAllBytes(string path, byte[] bytes)
        {
            CreateParentDirectory(path);
            File.WriteAllBytes(path, bytes);
        }

        private static void CreateParentDirectory(string path)
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }
    }
}
