using System;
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
            // This is the well-known SHA-1 of "abc", as lowercase hex with no separators.
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", HashUtil.Sha1Digest("abc"));
        }

        [Fact]
        public void DecryptAndValidateDecryptsInflatesAndChecksTheHash()
        {
            var json = "{\"questions\":[]}";
            // The data is compressed before it is encrypted, so DecryptAndValidate must decrypt,
            // then inflate, then check the SHA-1 of the plain JSON.
            var response = new DataResponse
            {
                Data = AesUtil.Encrypt(CompressionUtil.CompressString(json, "deflate"), "key"),
                DataHash = HashUtil.Sha1Digest(json),
                Encrypted = 1,
                Compression = "deflate",
            };
            response.DecryptAndValidate("key");
            Assert.Equal(json, response.Data);

            var tampered = new DataResponse { Data = json, DataHash = HashUtil.Sha1Digest(json + " ") };
            // Assert.Throws matches the exact type, so the hash mismatch must raise a plain
            // Exception, not a subclass.
            Assert.Throws<Exception>(() => tampered.DecryptAndValidate("key"));
        }
    }
}
