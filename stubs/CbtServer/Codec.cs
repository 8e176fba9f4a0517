// Stand-in for the real CBT server: the encodings its replies and requests use
// (OpenSSL "Salted__" AES-256-CBC with MD5 key derivation, SHA-1 hex, raw deflate, form and multipart bodies).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace CbtServer
{
    public static class Codec
    {
        /// <summary>AES-256-CBC, PKCS#7, key and IV from MD5(prev + pass + salt); base64 of "Salted__" + salt + cipher.</summary>
        public static string Encrypt(string plain, string passphrase)
        {
            var salt = RandomNumberGenerator.GetBytes(8);
            using var aes = Aes.Create();
            DeriveKeyAndIv(passphrase, salt, out var key, out var iv);
            aes.Key = key;
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), iv);
            return Convert.ToBase64String(Encoding.ASCII.GetBytes("Salted__").Concat(salt).Concat(cipher).ToArray());
        }

        public static string Decrypt(string base64, string passphrase)
        {
            var bytes = Convert.FromBase64String(base64);
            using var aes = Aes.Create();
            DeriveKeyAndIv(passphrase, bytes[8..16], out var key, out var iv);
            aes.Key = key;
            return Encoding.UTF8.GetString(aes.DecryptCbc(bytes[16..], iv));
        }

        private static void DeriveKeyAndIv(string passphrase, byte[] salt, out byte[] key, out byte[] iv)
        {
            var pass = Encoding.UTF8.GetBytes(passphrase);
            var all = new List<byte>();
            var last = Array.Empty<byte>();
            while (all.Count < 48)
            {
                last = MD5.HashData(last.Concat(pass).Concat(salt).ToArray());
                all.AddRange(last);
            }
            key = all.Take(32).ToArray();
            iv = all.Skip(32).Take(16).ToArray();
        }

        public static string Sha1(string text) => Sha1(Encoding.UTF8.GetBytes(text));

        public static string Sha1(byte[] bytes) => Convert.ToHexStringLower(SHA1.HashData(bytes));

        public static string Sha256(byte[] bytes) => Convert.ToHexStringLower(SHA256.HashData(bytes));

        /// <summary>SHA-1 applied 1000 times, as the clients build auth_code.</summary>
        public static string AuthCode(string text)
        {
            for (var i = 0; i < 1000; i++)
            {
                text = Sha1(text);
            }
            return text;
        }

        /// <summary>Raw deflate of the UTF-8 text, as base64.</summary>
        public static string Deflate(string text)
        {
            using var ms = new MemoryStream();
            using (var deflate = new DeflateStream(ms, CompressionMode.Compress))
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                deflate.Write(bytes, 0, bytes.Length);
            }
            return Convert.ToBase64String(ms.ToArray());
        }

        public static Dictionary<string, string> ParseForm(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (var pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var i = pair.IndexOf('=');
                var name = WebUtility.UrlDecode(i < 0 ? pair : pair[..i]);
                form[name] = i < 0 ? "" : WebUtility.UrlDecode(pair[(i + 1)..]);
            }
            return form;
        }

        /// <summary>
        /// Splits a multipart body: parts without a filename become text fields, the part with a
        /// filename is the uploaded file.
        /// </summary>
        public static (Dictionary<string, string> fields, byte[] file) ParseMultipart(byte[] body, string contentType)
        {
            var boundary = Regex.Match(contentType, "boundary=\"?([^\";]+)").Groups[1].Value;
            var text = Encoding.Latin1.GetString(body);
            var fields = new Dictionary<string, string>();
            byte[] file = null;
            foreach (var segment in text.Split("--" + boundary).Skip(1))
            {
                if (segment.StartsWith("--"))
                {
                    break;
                }
                var part = segment.StartsWith("\r\n") ? segment[2..] : segment;
                var split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                var headers = part[..split];
                var content = part[(split + 4)..];
                if (content.EndsWith("\r\n"))
                {
                    content = content[..^2];
                }
                var name = Regex.Match(headers, "\\bname=(\"?)([^\";\r\n]*)\\1").Groups[2].Value;
                var bytes = Encoding.Latin1.GetBytes(content);
                if (Regex.IsMatch(headers, "\\bfilename="))
                {
                    file = bytes;
                }
                else
                {
                    fields[name] = Encoding.UTF8.GetString(bytes);
                }
            }
            return (fields, file);
        }
    }
}
