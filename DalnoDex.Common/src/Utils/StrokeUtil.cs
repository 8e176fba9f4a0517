using System.IO;
using System.Windows.Ink;

namespace DalnoDex.Common.Utils
{
    public static class StrokeUtil
    {
        /// <summary>
        /// StrokeCollectionをバイナリデータに変換して保存する。
        /// </summary>
        /// <param name="strokeCollection">ストロークのコレクション</param>
        /// <param name="path">保存先パス</param>
        public static void Save(StrokeCollection strokeCollection, string path)
        {
            string? dir = Path.GetDirectoryName(path);

            // A bare file name has an empty directory, and CreateDirectory would throw on it.
            if (!string.IsNullOrEmpty(dir))
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }

            // FileMode.Create truncates any existing file.
            using (var fs = new FileStream(path, FileMode.Create))
            {
                strokeCollection.Save(fs);
            }
        }

        /// <summary>
        /// StrokeCollectionを読み込む。
        /// </summary>
        /// <param name="path">対象のパス</param>
        /// <returns>StrokeCollection</returns>
        public static StrokeCollection Load(string path)
        {
            // Throws if the file is missing. The stream is closed only after the constructor has
            // read all the strokes.
            using (var fs = new FileStream(path, FileMode.Open))
            {
                return new StrokeCollection(fs);
            }
        }

        /// <summary>
        /// 指定したStrokeCollectionをバイナリにして返却する。
        /// </summary>
        /// <param name="strokeCollection">ストロークコレクション</param>
        /// <param name="compress">データを圧縮するかどうか</param>
        /// <returns>バイナリデータ</returns>
        public static byte[]? SaveToBytes(StrokeCollection strokeCollection, bool compress = true)
        {
            // Empty or null input gives null, not an empty array. LoadFromBytes maps both null and
            // empty back to an empty collection.
            if ((strokeCollection == null) || (strokeCollection.Count == 0)) return null;

            byte[] result;
            using (var ms = new MemoryStream())
            {
                // The compress flag chooses ISF's compressed encoding. LoadFromBytes reads either
                // form.
                strokeCollection.Save(ms, compress);
                result = ms.ToArray();
            }
            return result;
        }

        /// <summary>
        /// 指定したバイナリから StrokeCollectionに変換して返す。
        /// </summary>
        /// <param name="data">データ</param>
        /// <returns>StrokeCollection</returns>
        public static StrokeCollection LoadFromBytes(byte[] data)
        {
            if ((data == null) || (data.Length == 0)) return new StrokeCollection();

            using (var ms = new MemoryStream(data))
            {
                return new StrokeCollection(ms);
            }
        }
    }
}
