/*
 * Turns a raw IDataResponse into plain data in place. DecryptAndValidate runs Decrypt, then
 * Decompress, then Validate, and each of these rewrites the response's own properties. Decrypt and
 * Decompress reset their flag or setting once they have worked, so a repeated call does nothing.
 * Validate hashes whatever Data holds at the moment it runs.
 */
using System;
namespace DalnoDex.Core.Utils
{
    public static class DataResponseExtensions
    {
        public static void Decrypt(this IDataResponse response, string commonKey)
        {
            if (response.Encrypted != 1)
            {
                return;
            }

            // A null commonKey falls back to the fixed key string written here.
            string key = commonKey ?? "YOUR_COMMON_KEY_HERE";

            response.Data = Utils.AesUtil.Decrypt(response.Data, key);

            if (response.Images != null)
            {
                response.Images = Utils.AesUtil.Decrypt(response.Images, key);
            }

            if (response.Sounds != null)
            {
                response.Sounds = Utils.AesUtil.Decrypt(response.Sounds, key);
            }

            // Clearing the flag keeps a second call from decrypting text that is already plain.
            response.Encrypted = 0;
        }

        public static void Validate(this IDataResponse response)
        {
            if (response.Nohash == 1)
            {
                return;
            }

            var hash = Utils.HashUtil.Sha1Digest(response.Data);
            var responseHash = response.DataHash;
            // This is plain string equality, so the digest and DataHash must also match in letter
            // case.
            if (hash != responseHash)
            {
                throw new Exception("Response DataHash Error responseDataHash=" + responseHash + ", dataHash=" + hash);
            }
        }

        public static void DecryptAndValidate(this IDataResponse response, string commonKey)
        {
            response.Decrypt(commonKey);
            // Decompression runs before Validate, so DataHash must be the digest of the decrypted,
            // decompressed text.
            response.Decompress();
            response.Validate();
        }

        public static void Decompress(this IDataResponse response)
        {
            if (string.IsNullOrEmpty(response.Compression) || response.Compression == "none")
            {
                return;
            }

            response.Data = Utils.CompressionUtil.DecompressString(response.Data, response.Compression);

            if (response.Images != null)
            {
                response.Images = Utils.CompressionUtil.DecompressString(response.Images, response.Compression);
            }

            if (response.Sounds != null)
            {
                response.Sounds = Utils.CompressionUtil.DecompressString(response.Sounds, response.Compression);
            }

            response.Compression = null;
        }
    }
}
