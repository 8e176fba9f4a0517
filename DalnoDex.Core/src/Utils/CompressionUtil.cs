/*
 * Converts between raw and compressed byte arrays and strings, with a compression type string
 * selecting the format. "deflate" uses raw Deflate through DeflateStream, null or empty passes the
 * data through unchanged, and any other value also returns the input without compressing it. The
 * string helpers add UTF-8 encoding and Base64 on top, but only when a type is given, so text with
 * no type is neither compressed nor Base64-encoded. A round trip works only if the decompress side
 * receives the same type string as the compress side.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace DalnoDex.Core.Utils
{
    public static class CompressionUtil
    {
        /// <summary>
        /// Deflate圧縮を使用してバイト配列を圧縮します
        /// </summary>
        /// <param name="data">圧縮するデータ</param>
        /// <returns>圧縮されたデータ</returns>
        public static byte[] CompressDeflate(byte[] data)
        {
            using (var ms = new MemoryStream())
            {
                using (var deflateStream = new DeflateStream(ms, CompressionMode.Compress))
                {
                    // The DeflateStream is disposed before ToArray so that it flushes its final
                    // block into ms; reading ms inside the inner using would return incomplete
                    // output.
                    deflateStream.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Deflate圧縮されたデータを解凍します
        /// </summary>
        /// <param name="compressedData">圧縮されたデータ</param>
        /// <returns>解凍されたデータ</returns>
        public static byte[] DecompressDeflate(byte[] compressedData)
        {
            using (var input = new MemoryStream(compressedData))
            using (var output = new MemoryStream())
            {
                using (var deflateStream = new DeflateStream(input, CompressionMode.Decompress))
                {
                    // CopyTo reads until the Deflate data ends; bytes that are not valid Deflate
                    // make DeflateStream throw InvalidDataException.
                    deflateStream.CopyTo(output);
                    return output.ToArray();
                }
            }
        }

        /// <summary>
        /// 指定した圧縮方式を使用してデータを圧縮します
        /// </summary>
        /// <param name="data">圧縮するデータ</param>
        /// <param name="compressionType">圧縮方式 ("deflate" or null/empty)</param>
        /// <returns>圧縮されたデータ</returns>
        public static byte[] Compress(byte[] data, string? compressionType)
        {
            if (string.IsNullOrEmpty(compressionType))
            {
                return data;
            }

            // Matching is exact and case-sensitive, so "Deflate" or "gzip" takes the default arm
            // and returns the same array uncompressed.
            return compressionType switch
            {
                "deflate" => CompressDeflate(data),
                _ => data
            };
        }

        /// <summary>
        /// 指定した圧縮方式を使用してデータを解凍します
        /// </summary>
        /// <param name="compressedData">圧縮されたデータ</param>
        /// <param name="compressionType">圧縮方式 ("deflate" or null/empty)</param>
        /// <returns>解凍されたデータ</returns>
        public static byte[] Decompress(byte[] compressedData, string? compressionType)
        {
            if (string.IsNullOrEmpty(compressionType))
            {
                return compressedData;
            }

            return compressionType switch
            {
                "deflate" => DecompressDeflate(compressedData),
                _ => compressedData
            };
        }

        /// <summary>
        /// 文字列を圧縮してBase64文字列として返します
        /// </summary>
        /// <param name="data">圧縮する文字列</param>
        /// <param name="compressionType">圧縮方式</param>
        /// <returns>圧縮されたデータのBase64文字列</returns>
        public static string CompressString(string data, string? compressionType)
        {
            // With no type the text is returned as is, not Base64, so DecompressString must also
            // receive a null or empty type to return it unchanged.
            if (string.IsNullOrEmpty(compressionType))
            {
                return data;
            }

            // An unrecognized type still reaches here: the bytes pass through uncompressed but are
            // Base64-encoded, so "ab" with type "gzip" becomes "YWI=".
            var bytes = System.Text.Encoding.UTF8.GetBytes(data);
            var compressed = Compress(bytes, compressionType);
            return Convert.ToBase64String(compressed);
        }

        /// <summary>
        /// Base64文字列として圧縮されたデータを解凍して文字列を返します
        /// </summary>
        /// <param name="compressedData">圧縮されたデータのBase64文字列</param>
        /// <param name="compressionType">圧縮方式</param>
        /// <returns>解凍された文字列</returns>
        public static string DecompressString(string compressedData, string? compressionType)
        {
            if (string.IsNullOrEmpty(compressionType))
            {
                return compressedData;
            }

            // FromBase64String throws FormatException when the input is not valid Base64, for
            // example text that was stored without a compression type.
            var bytes = Convert.FromBase64String(compressedData);
            var decompressed = Decompress(bytes, compressionType);
            return System.Text.Encoding.UTF8.GetString(decompressed);
        }

        /// <summary>
        /// バイト配列を圧縮してバイト配列として返します
        /// </summary>
        /// <param name="data">圧縮するデータ</param>
        /// <param name="compressionType">圧縮方式</param>
        /// <returns>圧縮されたデータ</returns>
        public static byte[] CompressBytes(byte[] data, string? compressionType)
        {
            // Same rules as Compress: null, empty or unrecognized types return the original array.
            return Compress(data, compressionType);
        }

        /// <summary>
        /// バイト配列として圧縮されたデータを解凍してバイト配列を返します
        /// </summary>
        /// <param name="compressedData">圧縮されたデータ</param>
        /// <param name="compressionType">圧縮方式</param>
        /// <returns>解凍されたデータ</returns>
        public static byte[] DecompressBytes(byte[] compressedData, string? compressionType)
        {
            return Decompress(compressedData, compressionType);
        }

        /// <summary>
        /// バイト配列を文字列に変換します（UTF-8）
        /// </summary>
        /// <param name="bytes">変換するバイト配列</param>
        /// <returns>変換された文字列</returns>
        public static string BytesToString(byte[] bytes)
        {
            return System.Text.Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// 文字列をバイト配列に変換します（UTF-8）
        /// </summary>
        /// <param name="str">変換する文字列</param>
        /// <returns>変換されたバイト配列</returns>
        public static byte[] StringToBytes(string str)
        {
            return System.Text.Encoding.UTF8.GetBytes(str);
        }
    }
}
