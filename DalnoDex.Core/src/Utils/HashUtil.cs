using System.Security.Cryptography;
using System.Text;

namespace DalnoDex.Core.Utils
{
    /// <summary>
    /// SHA-1 digests as lower-case hex; callers that store upper case call ToUpper themselves.
    /// </summary>
    public static class HashUtil
    {
        public static string Sha1Digest(string text)
        {
            return Sha1Digest(Encoding.UTF8.GetBytes(text));
        }

        public static string Sha1Digest(byte[] bytes)
        {
            var hash = SHA1.HashData(bytes);
            var builder = new StringBuilder(hash.Length * 2);
            foreach (var b in hash)
            {
                builder.Append(b.ToString("x2"));
            }
            return builder.ToString();
        }
    }
}
