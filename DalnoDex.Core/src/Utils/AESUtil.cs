/*
 * Encrypts and decrypts text and bytes with AES-256 in CBC mode with PKCS#7 padding, in a layout
 * that starts with the ASCII marker "Salted__" followed by an 8-byte salt and then the ciphertext,
 * as in OpenSSL's salted format. The key and IV are not stored; every method derives them again
 * from the password and the salt read from or written to that header, using chained MD5. Encrypt
 * returns header plus ciphertext as Base64, and the Decrypt overloads and DecryptBytes read the
 * salt from bytes 8 to 15 and decrypt from byte 16 onward. EncryptHeader and AesWriter build the
 * same layout step by step. AppendToFile extends such a file in place, and CreateEntryptedJson
 * wraps Encrypt's output in a JSON envelope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using DalnoDex.Core.Utils.Json;
using Newtonsoft.Json.Linq;

namespace DalnoDex.Core.Utils
{

    public static class AesUtil
    {
        // ソルトを生成する（安全な乱数生成器を使用する）
        public static byte[] GenerateSalt()
        {
            // The salt length of 8 matches the fixed 8-byte salt slot in the header that every
            // reader here expects.
            var salt = new byte[8];
            // GetNonZeroBytes fills all 8 bytes with random values, none of them zero.
            new RNGCryptoServiceProvider().GetNonZeroBytes(salt);
            return salt;
        }

        public static byte[] GetSalt(byte[] bytes)
        {
            var salt = new byte[8];
            var stream = new MemoryStream(bytes);
            // Skips the 8-byte "Salted__" marker, so the salt is bytes 8 to 15; if the input is
            // shorter than 16 bytes, the unread salt bytes stay zero.
            stream.Position += 8;
            stream.Read(salt, 0, 8);

            return salt;
        }

        /// <summary>
        /// Returns only the 16-byte header (marker plus salt) for the given salt, for callers that
        /// write the ciphertext themselves, for example with AesWriter.
        /// </summary>
        public static byte[] EncryptHeader(string password, byte[] salt)
        {
            using (var aes = new AesCryptoServiceProvider())
            {
                aes.BlockSize = 128;
                aes.KeySize = 256;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.Zeros;
                byte[] key, iv;


                DeriveKeyAndIv(password, salt, out key, out iv);

                aes.Key = key;
                aes.IV = iv;

                var output = new MemoryStream();
                output.Write(Encoding.ASCII.GetBytes("Salted__"), 0, 8);
                output.Write(salt, 0, 8);

                return output.ToArray();
            }
        }


        /// <summary>
        /// Expects the file to hold the 16-byte header followed by whole 16-byte ciphertext blocks.
        /// It decrypts the last block to recover the tail of the plaintext, then overwrites that
        /// block by encrypting the tail followed by plainText, so the file stays one unbroken CBC
        /// chain.
        /// </summary>
        public static void AppendToFile(string plainText, string password, string path)
        {
            using (var aes = new AesCryptoServiceProvider())
            using (var fileStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                byte[] buf = null;
                int size = 0;

                aes.BlockSize = 128;
                aes.KeySize = 256;
                aes.Mode = CipherMode.CBC;

                // 共通鍵方式では暗号化と復号で同じパディングを使う必要がある 
                aes.Padding = PaddingMode.PKCS7;


                var salt = new byte[8];

                // Reads the salt from the header so the key and IV match the ones used when the
                // file was first written.
                fileStream.Position += 8;
                fileStream.Read(salt, 0, 8);

                byte[] key, iv;


                DeriveKeyAndIv(password, salt, out key, out iv);

                aes.Key = key;
                aes.IV = iv;

                var beforeIv = new byte[iv.Length];


                var length = fileStream.Length;

                // With at least 48 bytes (header plus two blocks), the last block's CBC input is
                // the block before it. For a 64-byte file, bytes 32 to 47 become the IV and the
                // read leaves the position at 48, the start of the last block.
                if (length >= iv.Length * 3)
                {
                    fileStream.Position = length - iv.Length * 2;
                    fileStream.Read(beforeIv, 0, beforeIv.Length);
                    aes.IV = beforeIv;
                }
                else
                {
                    // With only one ciphertext block (a 32-byte file), that block was encrypted
                    // with the derived IV, so the position moves to byte 16 and the derived IV
                    // stays.
                    fileStream.Position = length - iv.Length;
                    aes.IV = iv;
                }


                // Reads the last ciphertext block, then moves back to its start so the new
                // ciphertext overwrites it.
                fileStream.Read(beforeIv, 0, beforeIv.Length);
                fileStream.Position = length - iv.Length;

                using (var ms = new MemoryStream(beforeIv))
                using (var decryptor = aes.CreateDecryptor())
                using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                {
                    buf = new byte[iv.Length];
                    // Decryption strips the PKCS#7 padding, so size is the number of real
                    // plaintext bytes in the last block. A full 16 bytes of padding gives 0.
                    size = cs.Read(buf, 0, buf.Length);
                }


                // The encryptor uses the same IV as the decryptor, so re-encrypting the recovered
                // tail continues the chain from the same point.
                using (var encryptor = aes.CreateEncryptor())
                using (var cs = new CryptoStream(fileStream, encryptor, CryptoStreamMode.Write))
                using (var writer = new StreamWriter(cs))
                {
                    if (size != 0)
                    {
                        // Written straight to the CryptoStream before the writer flushes its
                        // buffer, so the old tail bytes come before the new text.
                        cs.Write(buf, 0, size);
                    }

                    // StreamWriter encodes with its default UTF-8. Disposing the writer flushes it
                    // and closes the CryptoStream, which writes the final padded block.
                    writer.Write(plainText);
                }
            }
        }


        /// <summary>
        /// 暗号化
        /// AES256 - CBC方式 - PKCS#7パディング
        /// </summary>
        /// <param name="plainText"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string Encrypt(string plainText, string password)
        {
            // 文字列をバイト配列に変換
            var source = new MemoryStream(Encoding.UTF8.GetBytes(plainText));

            // For a 5-byte UTF-8 input, the output is 16 header bytes plus one 16-byte block, 32
            // bytes in all, which is 44 Base64 characters.
            using (var aes = new AesCryptoServiceProvider())
            {
                aes.BlockSize = 128;
                aes.KeySize = 256;
                aes.Mode = CipherMode.CBC;

                // 共通鍵方式では暗号化と復号で同じパディングを使う必要がある 
                aes.Padding = PaddingMode.PKCS7;

                // ソルトを生成する（安全な乱数生成器を使用する）
                var salt = new byte[8];
                // The salt is random for each call, so encrypting the same text twice gives
                // different results.
                new RNGCryptoServiceProvider().GetNonZeroBytes(salt);

                byte[] key, iv;


                DeriveKeyAndIv(password, salt, out key, out iv);

                aes.Key = key;
                aes.IV = iv;


                var buffer = new byte[4096]; // バッファを用意

                // 暗号化した文字が帰るストリーム
                var output = new MemoryStream();

                using (var encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
                using (var cs = new CryptoStream(output, encryptor, CryptoStreamMode.Write))
                {
                    // The header goes directly to output and not through the CryptoStream, so it
                    // stays unencrypted ahead of the ciphertext, where Decrypt reads it.
                    output.Write(Encoding.ASCII.GetBytes("Salted__"), 0, 8);
                    output.Write(salt, 0, 8);


                    int size;
                    while ((size = source.Read(buffer, 0, buffer.Length)) > 0) // バッファから取り出した時にそれなりのサイズがあるかどうかのチェック
                    {
                        cs.Write(buffer, 0, size); // バッファから取り出したものを書き込む
                    }

                    // Writes the last block with its padding; without it, ToArray would miss the
                    // last block.
                    cs.FlushFinalBlock();

                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }


        /// <summary>
        /// 復号
        /// AES256 - CBC方式 - PKCS#7パディング
        /// </summary>
        /// <param name="base64"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string Decrypt(string base64, string password)
        {
            // Expects the Base64 form produced by Encrypt.
            var bytes = Convert.FromBase64String(base64);

            var salt = new byte[8];
            var stream = new MemoryStream(bytes);
            // After skipping the marker and reading the salt, the stream sits at byte 16, so the
            // CryptoStream reads only ciphertext.
            stream.Position += 8;
            stream.Read(salt, 0, 8);

            var output = new MemoryStream();

            using (var aes = new AesCryptoServiceProvider())
            {
                aes.BlockSize = 128;
                aes.KeySize = 256;
                aes.Mode = CipherMode.CBC;

                // 共通鍵方式では暗号化と復号で同じパディングを使う必要がある 
                aes.Padding = PaddingMode.PKCS7;

                byte[] key, iv;


                DeriveKeyAndIv(password, salt, out key, out iv);

                aes.Key = key;
                aes.IV = iv;


                var buffer = new byte[4096]; // バッファを用意

                var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using (var cs = new CryptoStream(stream, decryptor, CryptoStreamMode.Read))
                {
                    int size;
                    // Read returns 0 at the end of the stream, once the final block has been read
                    // and its padding removed.
                    while ((size = cs.Read(buffer, 0, buffer.Length)) > 0) // バッファから取り出した時にそれなりのサイズがあるかどうかのチェック
                    {
                        output.Write(buffer, 0, size); // バッファから取り出したものを書き込む
                    }

                    return Encoding.UTF8.GetString(output.ToArray());
                }
            }
        }

        /// <summary>
        /// Same steps as Decrypt(string, string), but returns the raw plaintext bytes without
        /// decoding them as UTF-8.
        /// </summary>
        public static byte[] DecryptBytes(string base64, string password)
        {
            var bytes = Convert.FromBase64String(base64);

            var salt = new byte[8];
            var stream = new MemoryStream(bytes);
            stream.Position += 8;
            stream.Read(salt, 0, 8);

            var output = new MemoryStream();

            using (var aes = new AesCryptoServiceProvider())
            {
                aes.BlockSize = 128;
                aes.KeySize = 256;
                aes.Mode = CipherMode.CBC;

                // 共通鍵方式では暗号化と復号で同じパディングを使う必要がある 
                aes.Padding = PaddingMode.PKCS7;

                byte[] key, iv;


                DeriveKeyAndIv(password, salt, out key, out iv);

                aes.Key = key;
                aes.IV = iv;


                var buffer = new byte[4096]; // バッファを用意

                var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using (var cs = new CryptoStream(stream, decryptor, CryptoStreamMode.Read))
                {
                    int size;
                    while ((size = cs.Read(buffer, 0, buffer.Length)) > 0) // バッファから取り出した時にそれなりのサイズがあるかどうかのチェック
                    {
                        output.Write(buffer, 0, size); // バッファから取り出したものを書き込む
                    }

                    return output.ToArray();
                }
            }
        }
        
        /// <summary>
        /// Takes the header-plus-ciphertext bytes directly instead of Base64; otherwise the same as
        /// Decrypt(string, string).
        /// </summary>
        public static string Decrypt(byte[] bytes, string password)
        {
            var salt = new byte[8];
            var stream = new MemoryStream(bytes);
            stream.Position += 8;
            stream.Read(salt, 0, 8);

            var output = new MemoryStream();

            using (var aes = new AesCryptoServiceProvider())
            {
                aes.BlockSize = 128;
                aes.KeySize = 256;
                aes.Mode = CipherMode.CBC;

                // 共通鍵方式では暗号化と復号で同じパディングを使う必要がある 
                aes.Padding = PaddingMode.PKCS7;

                byte[] key, iv;


                DeriveKeyAndIv(password, salt, out key, out iv);

                aes.Key = key;
                aes.IV = iv;


                var buffer = new byte[4096]; // バッファを用意

                var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using (var cs = new CryptoStream(stream, decryptor, CryptoStreamMode.Read))
                {
                    int size;
                    while ((size = cs.Read(buffer, 0, buffer.Length)) > 0) // バッファから取り出した時にそれなりのサイズがあるかどうかのチェック
                    {
                        output.Write(buffer, 0, size); // バッファから取り出したものを書き込む
                    }

                    return Encoding.UTF8.GetString(output.ToArray());
                }
            }
        }

        /// <summary>
        /// パスワード＋ソルトから AES256 用のキーと初期化ベクターを生成する
        /// 当たり前だが暗号化と復号で共通
        /// </summary>
        /// <param name="passphrase"></param>
        /// <param name="salt"></param>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        private static void DeriveKeyAndIv(string passphrase, byte[] salt, out byte[] key, out byte[] iv)
        {
            // Each MD5 round adds 16 bytes to this list. The key and IV together need 48 bytes, so
            // the loop runs exactly three rounds.
            var saltedHash = new List<byte>(48); // 32 byte for key + 16 byte for initialization vector
            var password = Encoding.UTF8.GetBytes(passphrase);
            var lastHash = new byte[0];

            var md5 = MD5.Create();
            var enough = false;

            while (!enough)
            {
                // Round one hashes password followed by salt, giving D1. Each later round hashes
                // the previous digest, then the password, then the salt, so D2 = MD5(D1 + password
                // + salt) and D3 = MD5(D2 + password + salt).
                var hash = new byte[lastHash.Length + password.Length + salt.Length];
                Buffer.BlockCopy(lastHash, 0, hash, 0, lastHash.Length);
                Buffer.BlockCopy(password, 0, hash, lastHash.Length, password.Length);
                Buffer.BlockCopy(salt, 0, hash, lastHash.Length + password.Length, salt.Length);

                lastHash = md5.ComputeHash(hash);
                saltedHash.AddRange(lastHash);

                if (saltedHash.Count >= 48)
                {
                    enough = true;
                }
            }

            key = new byte[32];
            iv = new byte[16];
            // The key is D1 followed by D2, and the IV is D3. An empty password still works,
            // because each round then hashes only the previous digest and the salt.
            saltedHash.CopyTo(0, key, 0, 32);
            saltedHash.CopyTo(32, iv, 0, 16);

            md5.Clear();
            md5 = null;
        }

        /// <summary>
        /// data holds the Base64 ciphertext from Encrypt. hash is computed over that ciphertext
        /// with "KMD" before it and "STD" after it, and data_hash is computed over the plaintext
        /// JSON. encrypted is set to 1.
        /// </summary>
        public static string CreateEntryptedJson(string innerJson, string commonKey)
        {
            var msg = new JObject();
            var json = Encrypt(innerJson, commonKey);
            msg["data"] = json;
            msg["hash"] = HashUtil.Sha1Digest("KMD" + json + "STD");
            msg["data_hash"] = HashUtil.Sha1Digest(innerJson);
            msg["encrypted"] = 1;
            return CoreJsonConverter.SerializeObject(msg);
        }
    }

    /// <summary>
    /// Encrypts a stream of writes in the same layout that AesUtil.Decrypt reads. Call WriteHeader
    /// before the first Write, then Dispose to finish the ciphertext.
    /// </summary>
    public class AesWriter : IDisposable
    {
        private readonly CryptoStream _cryptoStream;
        private readonly Stream _stream;
        /// <summary>
        /// Kept only so WriteHeader can write it into the header.
        /// </summary>
        private byte[] _salt;

        public AesWriter(Stream stream, string password, byte[] salt)
        {
            _salt = salt;
            // 暗号化されたデータの書き出し用ストリーム
            _stream = stream;

            var aes = new AesCryptoServiceProvider();
            aes.BlockSize = 128;
            aes.KeySize = 256;
            aes.Mode = CipherMode.CBC;

            // 共通鍵方式では暗号化と復号で同じパディングを使う必要がある 
            aes.Padding = PaddingMode.PKCS7;

            byte[] key, iv;


            DeriveKeyAndIv(password, salt, out key, out iv);
            aes.Key = key;
            aes.IV = iv;


            // 暗号化を行うストリーム
            var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
            // The CryptoStream writes into the same stream that WriteHeader writes to, so calling
            // WriteHeader first puts the header ahead of the ciphertext.
            _cryptoStream = new CryptoStream(stream, encryptor, CryptoStreamMode.Write);
        }

        public void WriteHeader()
        {
            _stream.Write(Encoding.ASCII.GetBytes("Salted__"), 0, 8);
            // Written to the underlying stream and not through the CryptoStream, so the header
            // stays unencrypted.
            _stream.Write(_salt, 0, 8);
        }

        public void Write(byte[] bytes)
        {
            _cryptoStream.Write(bytes, 0, bytes.Length);
            // In CBC mode only whole 16-byte blocks can be written out. Any bytes short of a full
            // block stay buffered until Dispose.
            _cryptoStream.Flush();
        }

        public void Dispose()
        {
            // Encrypts the remaining bytes with PKCS#7 padding. Closing the CryptoStream also
            // closes the stream passed to the constructor.
            _cryptoStream.FlushFinalBlock();
            _cryptoStream.Close();
        }

        /// <summary>
        /// A separate copy of AesUtil's derivation. It must stay identical to it, or AesUtil's
        /// Decrypt methods will derive a different key and IV and fail to decrypt what AesWriter
        /// wrote.
        /// </summary>
        private static void DeriveKeyAndIv(string passphrase, byte[] salt, out byte[] key, out byte[] iv)
        {
            var saltedHash = new List<byte>(48); // 32 byte for key + 16 byte for initialization vector
            var password = Encoding.UTF8.GetBytes(passphrase);
            var lastHash = new byte[0];

            var md5 = MD5.Create();
            var enough = false;

            while (!enough)
            {
                var hash = new byte[lastHash.Length + password.Length + salt.Length];
                Buffer.BlockCopy(lastHash, 0, hash, 0, lastHash.Length);
                Buffer.BlockCopy(password, 0, hash, lastHash.Length, password.Length);
                Buffer.BlockCopy(salt, 0, hash, lastHash.Length + password.Length, salt.Length);

                lastHash = md5.ComputeHash(hash);
                saltedHash.AddRange(lastHash);

                if (saltedHash.Count >= 48)
                {
                    enough = true;
                }
            }

            key = new byte[32];
            iv = new byte[16];
            saltedHash.CopyTo(0, key, 0, 32);
            saltedHash.CopyTo(32, iv, 0, 16);

            md5.Clear();
            md5 = null;
        }
    }
}
