/*
 * Tests the AES and hash helpers and the decrypt path of DataResponse through round trips. Text
 * encrypted by AesUtil, appended to a file, or streamed through AesWriter must come back through
 * AesUtil.Decrypt. DataResponse.DecryptAndValidate must decrypt, inflate and hash-check its Data
 * in place.
 */
using System;
using System.IO;
using System.Text;
using DalnoDex.Core.Utils;
using Xunit;

namespace DalnoDex.Tests.Core
{
    public class DataResponseTests
    {
        [Fact]
        public void AesUtilReadsOpenSslSaltedFormat()
        {
            // printf '{"a":1}' | openssl enc -aes-256-cbc -md md5 -a -pass pass:YOUR_COMMON_KEY
            Assert.Equal("{\"a\":1}", AesUtil.Decrypt("U2FsdGVkX1+UbCAzAAs6+qOb3VqNhLCkzP7oLj+0UHQ=", "YOUR_COMMON_KEY"));
            // Sha1Digest returns the digest as 40 lowercase hex characters.
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", HashUtil.Sha1Digest("abc"));
        }

        /// <summary>
        /// Appending to a file of one cipher block chains from the derived IV, and AesWriter's
        /// output, of any length, is finished on Dispose and read back by Decrypt.
        /// </summary>
        [Fact]
        public void AppendedAndWrittenFilesAreReadBackByDecrypt()
        {
            var path = Path.GetTempFileName();
            // Encrypt returns Base64, so it is decoded to raw bytes before writing, since the file
            // is later read as bytes.
            File.WriteAllBytes(path, Convert.FromBase64String(AesUtil.Encrypt("abc", "key")));
            AesUtil.AppendToFile("def", "key", path);
            Assert.Equal("abcdef", AesUtil.Decrypt(File.ReadAllBytes(path), "key"));
            File.Delete(path);

            var output = new MemoryStream();
            // The output is read only after the using block, because Dispose finishes the
            // encrypted stream.
            using (var writer = new AesWriter(output, "key", AesUtil.GenerateSalt()))
            {
                writer.WriteHeader();
                writer.Write(Encoding.UTF8.GetBytes("hello"));
            }
            Assert.Equal("hello", AesUtil.Decrypt(output.ToArray(), "key"));
        }

        [Fact]
        public void DecryptAndValidateDecryptsInflatesAndChecksTheHash()
        {
            var json = "{\"questions\":[]}";
            // Data is built in the reverse order of validation: deflate first, then encrypt. The
            // hash is over the plain JSON.
            var response = new DataResponse
            {
                Data = AesUtil.Encrypt(CompressionUtil.CompressString(json, "deflate"), "key"),
                DataHash = HashUtil.Sha1Digest(json),
                Encrypted = 1,
                Compression = "deflate",
            };
            response.DecryptAndValidate("key");
            // Data is replaced in place by the plain text.
            Assert.Equal(json, response.Data);

            // With Encrypted and Compression left unset, Data is checked as it is. A hash of
            // different text must throw, and Assert.Throws needs exactly Exception, not a
            // subclass.
            var tampered = new DataResponse { Data = json, DataHash = HashUtil.Sha1Digest(json + " ") };
            Assert.Throws<Exception>(() => tampered.DecryptAndValidate("key"));
        }
    }
}
