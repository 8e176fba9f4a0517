/*
 * Reads a stored JSON response from an IExaminationRepository and checks it against its hashes.
 * ParseResponse does the core work: it decrypts data, images and sounds when encrypted is 1,
 * checks the SHA-1 of the decrypted data against data_hash unless nohash is 1, and returns the
 * root with data replaced. Parse, DataHash and the data_hash branch of ValidateHash go through it.
 * Hash and the hash branch of ValidateHash instead digest the raw, undecrypted fields wrapped in
 * fixed prefix and suffix text.
 */
using System;
using Newtonsoft.Json.Linq;
using DalnoDex.Core.Repositories;

namespace DalnoDex.Core.Utils
{
    public class ResponseParser
    {
        public static JObject Parse(IExaminationRepository repository, string commonKey = null)
        {
            // The decrypted data field is itself JSON text, so it is parsed a second time here
            // into an object.
            return JObject.Parse((string)ParseResponse(repository, commonKey)["data"]);
        }

        public static string DataHash(IExaminationRepository repository)
        {
            try
            {
                // Any failure, a hash mismatch included, yields null instead of an exception.
                return (string)ParseResponse(repository, (string)null)["data_hash"];
            } catch (Exception)
            {
                return null;
            }
        }

        public static string Hash(IExaminationRepository repository)
        {
            try
            {
                var responseRoot = JObject.Parse(repository.Load());
                // A missing field adds nothing to the hashed text, because a null string
                // concatenates as empty.
                return Utils.HashUtil.Sha1Digest("KMD" + responseRoot["data"]?.ToString() + responseRoot["sounds"]?.ToString() + responseRoot["images"]?.ToString() + "STD");
            } catch (Exception)
            {
                return null;
            }
        }

        public static void ValidateHash(IExaminationRepository repository, string commonKey = null)
        {
            var responseRoot = JObject.Parse(repository.Load());

            if (responseRoot["hash"] != null)
            {
                string hash = Utils.HashUtil.Sha1Digest("KMD" + responseRoot["data"]?.ToString() + responseRoot["sounds"]?.ToString() + responseRoot["images"]?.ToString() + "STD");
                string responseHash = (string)responseRoot["hash"];

                if (hash != responseHash){
                    throw new System.Exception("Response DataHash Error");
                }
            }
            else if (responseRoot["data_hash"] != null)
            {
                // This call is made only for the exception it throws on a bad data_hash, and its
                // result is dropped. When neither hash nor data_hash is present, nothing is
                // checked.
                ParseResponse(repository, commonKey);
            }
        }

        public static JObject ParseResponse(IExaminationRepository repository, string commonKey)
        {
            return ParseResponse(repository.Load(), commonKey);
        }

        public static JObject ParseResponse(string json, string commonKey)
        {
            var responseRoot = JObject.Parse(json);
            string responseData = (string)responseRoot["data"];

            // encrypted is read through TryParse on its string form, so a numeric 1 and the text
            // "1" both enable decryption, while a missing or non-numeric field skips it.
            int encrypted;
            // 暗号解除
            if (int.TryParse((string)responseRoot["encrypted"], out encrypted) && encrypted == 1)
            {
                string key = commonKey ?? "YOUR_COMMON_KEY_HERE";

                responseData = Utils.AesUtil.Decrypt(responseData, key);

                if (((string)responseRoot["images"]) != null)
                {
                    responseRoot["images"] = Utils.AesUtil.Decrypt((string)responseRoot["images"], key);
                }

                if (((string)responseRoot["sounds"]) != null)
                {
                    responseRoot["sounds"] = Utils.AesUtil.Decrypt((string)responseRoot["sounds"], key);
                }
            }

            // 整合性チェック
            if (responseRoot["nohash"] == null || (int)responseRoot["nohash"] != 1)
            {
                // This is reached when nohash is missing or not 1, and a nohash that is present
                // but not numeric throws at the int cast. The digest is taken of the decrypted
                // data.
                var hash = Utils.HashUtil.Sha1Digest(responseData);
                var responseHash = (string)responseRoot["data_hash"];
                if (hash != responseHash)
                {
                    throw new Exception("Response DataHash Error responseDataHash=" + responseHash + ", dataHash=" + hash);
                }
            }

            // Only data is written back here, because images and sounds were already replaced on
            // the root during decryption.
            responseRoot["data"] = responseData;

            return responseRoot;
        }
    }
}
