using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace DalnoDex.Common.Utils
{
    public static class TextPathUtil
    {
        /// <summary>
        /// ストロークのリストをGZip圧縮したバイナリにして返す。
        /// </summary>
        public static byte[]? SaveToBytes<T>(List<T> textPaths)
        {
            // Null or empty input gives null. LoadFromBytes turns null and empty back into an
            // empty list.
            if (textPaths == null || textPaths.Count == 0)
                return null;

            // 1. まずばキスト形式の JSON に変換
            string jsonString = JsonConvert.SerializeObject(textPaths);
            byte[] jsonData = Encoding.UTF8.GetBytes(jsonString);

            // 2. GZip で包んで保存
            using var ms = new MemoryStream();
            // The GZip stream must be disposed before ToArray, or the final block and footer are
            // left out.
            using (var gzip = new GZipStream(ms, CompressionMode.Compress))
            {
                gzip.Write(jsonData, 0, jsonData.Length);
            }
            return ms.ToArray();
        }

        /// <summary>
        /// 保存されたGZip圧縮されたバイナリから、ストロークのリストを復元する。
        /// </summary>
        public static List<T> LoadFromBytes<T>(byte[] data)
        {
            // Invalid GZip or JSON data throws. A JSON null gives an empty list.
            if (data == null || data.Length == 0)
                return new List<T>();

            // 1. まず GZip を解凍
            string jsonString;
            using (var ms = new MemoryStream(data))
            using (var gzip = new GZipStream(ms, CompressionMode.Decompress))
            using (var sr = new StreamReader(gzip, Encoding.UTF8))
            {
                jsonString = sr.ReadToEnd();
            }

            // 2. JSON 文字列をオブジェクトに変換
            return JsonConvert.DeserializeObject<List<T>>(jsonString) ?? new List<T>();
        }
    }
}
