/*
 * Checks an extracted standalone app folder against its manifest.json, using an RSA public key
 * given as PEM text or taken from an embedded resource chosen by key id. ValidateAll runs the
 * steps in order: read and field-check the manifest, compare key ids, verify the detached
 * signature or demand one, then compare SHA-256 hashes of the listed files. Failures in
 * ValidateAll throw InvalidOperationException, while the helper checks log a reason and return
 * false. The PEM is parsed by a small DER reader in the constructor, so a malformed key fails at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using DalnoDex.Core.Models.StandaloneApp;
using DalnoDex.Core.Utils;
using Newtonsoft.Json;

namespace DalnoDex.Core.Services.Application
{
    public class StandaloneAppManifestValidator
    {
        // 埋め込みリソース "manifest-signing-<key_id>.pub" の名前規約
        private const string ResourcePrefix = "manifest-signing-";
        private const string ResourceSuffix = ".pub";
        /// <summary>
        /// Holds only the modulus and exponent; each VerifySignature call imports them into a new
        /// RSA provider.
        /// </summary>
        private readonly RSAParameters _publicKeyParams;

        // PEM を直に渡したコンストラクタで鍵の出所が不明な場合は null
        public string KeyId { get; }

        public StandaloneAppManifestValidator(string pemPublicKey)
            : this(pemPublicKey, null)
        {
        }

        public StandaloneAppManifestValidator(string pemPublicKey, string keyId)
        {
            _publicKeyParams = ParsePemPublicKey(pemPublicKey);
            KeyId = keyId;
        }

        /// <summary>
        /// Validates the key id format before any lookup. It then takes the first embedded resource
        /// whose name ends with manifest-signing-&lt;keyId&gt;.pub, so any namespace or folder
        /// prefix in the resource name is accepted. For an unknown id, the message lists the
        /// embedded ids.
        /// </summary>
        public static StandaloneAppManifestValidator CreateFromEmbeddedKey(string keyId)
        {
            if (string.IsNullOrEmpty(keyId))
            {
                throw new ArgumentException("key_id が空です", "keyId");
            }
            if (!KeyIdPattern.IsMatch(keyId))
            {
                throw new ArgumentException("key_id の形式が不正です: " + keyId, "keyId");
            }

            Assembly asm = typeof(StandaloneAppManifestValidator).Assembly;
            string resourceName = asm.GetManifestResourceNames()
                .FirstOrDefault(n => n.EndsWith(ResourcePrefix + keyId + ResourceSuffix, StringComparison.Ordinal));
            if (resourceName == null)
            {
                throw new InvalidOperationException("未知の key_id です: " + keyId + " (埋め込み済み: " + string.Join(", ", GetEmbeddedKeyIds()) + ")");
            }

            using (Stream s = asm.GetManifestResourceStream(resourceName))
            using (StreamReader r = new StreamReader(s, Encoding.UTF8))
            {
                return new StandaloneAppManifestValidator(r.ReadToEnd(), keyId);
            }
        }

        /// <summary>
        /// Returns the key ids of all embedded resources that follow the naming rule, sorted
        /// ordinally; names that do not parse are dropped.
        /// </summary>
        public static IReadOnlyList<string> GetEmbeddedKeyIds()
        {
            return typeof(StandaloneAppManifestValidator).Assembly.GetManifestResourceNames()
                .Select(ExtractKeyId)
                .Where(id => id != null)
                .OrderBy(id => id, StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>
        /// Example: for "Core.Keys.manifest-signing-prod-2.pub" the text between the last prefix
        /// and the suffix is "prod-2", which passes KeyIdPattern and is returned.
        /// </summary>
        private static string ExtractKeyId(string resourceName)
        {
            if (!resourceName.EndsWith(ResourceSuffix, StringComparison.Ordinal))
            {
                return null;
            }
            int start = resourceName.LastIndexOf(ResourcePrefix, StringComparison.Ordinal);
            if (start < 0)
            {
                return null;
            }
            start += ResourcePrefix.Length;
            int length = resourceName.Length - ResourceSuffix.Length - start;
            // Catches a name such as "manifest-signing-.pub": 21 characters minus 4 for the suffix
            // minus a start of 17 gives 0.
            if (length <= 0)
            {
                return null;
            }
            string candidate = resourceName.Substring(start, length);
            return KeyIdPattern.IsMatch(candidate) ? candidate : null;
        }

        /// <summary>
        /// Throws FileNotFoundException for a missing file. Throws InvalidOperationException for
        /// JSON null or when app_name, version, exe_relative_path or a non-empty files list is
        /// absent; other fields are not checked here.
        /// </summary>
        public static StandaloneAppManifest ReadManifest(string manifestPath)
        {
            if (!File.Exists(manifestPath))
            {
                throw new FileNotFoundException("manifest.json が見つかりません", manifestPath);
            }
            string json = File.ReadAllText(manifestPath, Encoding.UTF8);
            StandaloneAppManifest manifest = JsonConvert.DeserializeObject<StandaloneAppManifest>(json);
            if (manifest == null)
            {
                throw new InvalidOperationException("manifest.json のパースに失敗しました");
            }
            if (string.IsNullOrWhiteSpace(manifest.AppName))
            {
                throw new InvalidOperationException("manifest.json に app_name がありません");
            }
            if (string.IsNullOrWhiteSpace(manifest.Version))
            {
                throw new InvalidOperationException("manifest.json に version がありません");
            }
            if (string.IsNullOrWhiteSpace(manifest.ExeRelativePath))
            {
                throw new InvalidOperationException("manifest.json に exe_relative_path がありません");
            }
            if (manifest.Files == null || manifest.Files.Count == 0)
            {
                throw new InvalidOperationException("manifest.json に files がありません");
            }
            return manifest;
        }

        /// <summary>
        /// Returns false, after logging, when the signature file is missing. The signature is
        /// checked over the raw bytes of manifest.json with RSA PKCS#1 v1.5 and SHA-256, so
        /// re-saving the file with different whitespace or encoding makes it fail.
        /// </summary>
        public bool VerifySignature(string manifestPath, string signaturePath)
        {
            if (!File.Exists(signaturePath))
            {
                Logger.Info("manifest.json.sig が見つかりません: " + signaturePath);
                return false;
            }
            byte[] manifestBytes = File.ReadAllBytes(manifestPath);
            byte[] signatureBytes = File.ReadAllBytes(signaturePath);

            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(_publicKeyParams);
                return rsa.VerifyData(manifestBytes, CryptoConfig.MapNameToOID("SHA256"), signatureBytes);
            }
        }

        public static bool VerifyFileHashes(StandaloneAppManifest manifest, string extractedDir)
        {
            // The trailing separator makes the prefix test exact. With base C:\x\app\, a file
            // resolving to C:\x\app2\a.dll is rejected, although a bare C:\x\app prefix would let
            // it through.
            string baseFull = Path.GetFullPath(extractedDir);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            // Stops at the first failing entry. A manifest passes only if every listed file exists
            // inside the folder and matches its hash; files on disk that are not listed are not
            // examined.
            foreach (StandaloneAppFileEntry entry in manifest.Files)
            {
                if (string.IsNullOrEmpty(entry.Path))
                {
                    Logger.Info("ファイルパスが空です");
                    return false;
                }
                // Forward slashes become backslashes, and GetFullPath collapses ".." segments
                // before the containment check.
                string filePath = Path.GetFullPath(Path.Combine(extractedDir, entry.Path.Replace('/', '\\')));
                if (!filePath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Info("ファイルパスが展開フォルダ外を指しています: " + entry.Path);
                    return false;
                }
                if (!File.Exists(filePath))
                {
                    Logger.Info("ファイルが見つかりません: " + entry.Path);
                    return false;
                }
                string actualHash = ComputeSha256(filePath);
                // Case-insensitive, so upper- or lowercase hex in the manifest both match; a null
                // Sha256 never matches.
                if (!string.Equals(actualHash, entry.Sha256, StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Info("ハッシュ不一致: " + entry.Path + " expected=" + entry.Sha256 + " actual=" + actualHash);
                    return false;
                }
            }
            return true;
        }

        // マニフェスト署名を検証する。要求アプリの key_id（KeyId プロパティ）で埋め込み
        // 公開鍵が選定されているのに manifest 側の key_id が一致しなければ中止する。
        public StandaloneAppManifest ValidateAll(string extractedDir, bool requireSignature)
        {
            string manifestPath = Path.Combine(extractedDir, "manifest.json");
            string signaturePath = Path.Combine(extractedDir, "manifest.json.sig");

            StandaloneAppManifest manifest = ReadManifest(manifestPath);

            // The mismatch test runs only when both this validator and the manifest carry a key
            // id; if either is empty, it is skipped.
            if (!string.IsNullOrEmpty(KeyId)
                && !string.IsNullOrEmpty(manifest.KeyId)
                && !string.Equals(KeyId, manifest.KeyId, StringComparison.Ordinal))
            {
                throw new InvalidOperationException(
                    "key_id が一致しません: 検証鍵=" + KeyId + " manifest=" + manifest.KeyId
                    + " (" + manifest.AppName + " v" + manifest.Version + ")");
            }

            // A present signature file is always verified, whatever requireSignature says. The
            // flag only decides whether a missing file throws or is logged and skipped.
            if (File.Exists(signaturePath))
            {
                if (!VerifySignature(manifestPath, signaturePath))
                {
                    throw new InvalidOperationException(
                        "manifest.json の署名検証に失敗しました: " + manifestPath
                        + " (検証鍵=" + (KeyId ?? "(PEM 直接指定)") + ")");
                }
                Logger.Info("manifest.json 署名検証 OK: " + manifest.AppName + " v" + manifest.Version + " key_id=" + KeyId);
            }
            else if (requireSignature)
            {
                throw new InvalidOperationException(
                    "manifest.json.sig がありません: " + manifest.AppName + " v" + manifest.Version
                    + " (key_id=" + KeyId + " が指定されているため署名は必須です)");
            }
            else
            {
                Logger.Info("manifest.json.sig なし、署名検証をスキップ: " + manifest.AppName + " v" + manifest.Version);
            }

            if (!VerifyFileHashes(manifest, extractedDir))
            {
                throw new InvalidOperationException("ファイルハッシュ検証に失敗しました: " + manifest.AppName + " v" + manifest.Version);
            }
            Logger.Info(string.Format("ファイルハッシュ検証 OK: {0} v{1} ({2} files)", manifest.AppName, manifest.Version, manifest.Files.Count));

            return manifest;
        }

        /// <summary>
        /// Returns 64 lowercase hex characters, which VerifyFileHashes compares case-insensitively.
        /// </summary>
        internal static string ComputeSha256(string filePath)
        {
            using (SHA256 sha256 = SHA256.Create())
            using (FileStream fs = File.OpenRead(filePath))
            {
                byte[] hash = sha256.ComputeHash(fs);
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        // PEM PUBLIC KEY (SubjectPublicKeyInfo) → RSAParameters
        private static RSAParameters ParsePemPublicKey(string pem)
        {
            // Only the PUBLIC KEY header and footer are removed. Any other PEM label stays in the
            // text, and Convert.FromBase64String then throws FormatException.
            string base64 = pem
                .Replace("-----BEGIN PUBLIC KEY-----", "")
                .Replace("-----END PUBLIC KEY-----", "")
                .Replace("\r", "").Replace("\n", "").Trim();
            byte[] spki = Convert.FromBase64String(base64);
            return ParseSpki(spki);
        }

        // ASN.1 DER の最小パーサ: SEQUENCE { SEQUENCE { OID, NULL }, BIT STRING { RSAPublicKey } }
        private static RSAParameters ParseSpki(byte[] der)
        {
            // Lengths of the outer SEQUENCE, the BIT STRING and the RSAPublicKey SEQUENCE are read
            // only to move past them. Reading beyond the array's end throws
            // IndexOutOfRangeException.
            int offset = 0;
            // outer SEQUENCE
            ExpectTag(der, ref offset, 0x30);
            ReadLength(der, ref offset);
            // algorithm identifier SEQUENCE
            ExpectTag(der, ref offset, 0x30);
            int algLen = ReadLength(der, ref offset);
            // The algorithm OID and its parameters are skipped unread, so the key type is not
            // checked here.
            offset += algLen; // skip
            // BIT STRING
            ExpectTag(der, ref offset, 0x03);
            ReadLength(der, ref offset);
            offset++; // skip unused bits byte

            // RSAPublicKey SEQUENCE { modulus, exponent }
            ExpectTag(der, ref offset, 0x30);
            ReadLength(der, ref offset);

            ExpectTag(der, ref offset, 0x02);
            int modLen = ReadLength(der, ref offset);
            byte[] modulus = ReadUnsignedInteger(der, ref offset, modLen);

            ExpectTag(der, ref offset, 0x02);
            int expLen = ReadLength(der, ref offset);
            byte[] exponent = ReadUnsignedInteger(der, ref offset, expLen);

            return new RSAParameters { Modulus = modulus, Exponent = exponent };
        }

        /// <summary>
        /// On a match it moves past the single tag byte; otherwise it throws, reporting both tags
        /// and the offset.
        /// </summary>
        private static void ExpectTag(byte[] data, ref int offset, byte expectedTag)
        {
            if (data[offset] != expectedTag)
            {
                throw new InvalidOperationException(
                    string.Format("DER: expected tag 0x{0:X2} at offset {1}, got 0x{2:X2}", expectedTag, offset, data[offset]));
            }
            offset++;
        }

        /// <summary>
        /// Short form: a first byte below 0x80 is the length itself, so 0x40 gives 64. Long form:
        /// the low seven bits count the big-endian bytes that follow, so 0x82 0x01 0x0F gives
        /// length 0x010F = 271.
        /// </summary>
        private static int ReadLength(byte[] data, ref int offset)
        {
            int first = data[offset++];
            if ((first & 0x80) == 0)
            {
                return first;
            }
            int numBytes = first & 0x7F;
            int length = 0;
            for (int i = 0; i < numBytes; i++)
            {
                length = (length << 8) | data[offset++];
            }
            return length;
        }

        /// <summary>
        /// Example: a 2048-bit modulus with its top bit set is encoded as 257 bytes, the first
        /// being 0x00, and dropping that byte yields 256. A lone 0x00 byte is kept because of the
        /// length &gt; 1 test.
        /// </summary>
        private static byte[] ReadUnsignedInteger(byte[] data, ref int offset, int length)
        {
            // DER INTEGER may have leading 0x00 for positive numbers
            if (length > 1 && data[offset] == 0x00)
            {
                offset++;
                length--;
            }
            byte[] value = new byte[length];
            Array.Copy(data, offset, value, 0, length);
            offset += length;
            return value;
        }

        /// <summary>
        /// Key ids are 1 to 32 characters of lowercase letters, digits and hyphens, not starting
        /// with a hyphen.
        /// </summary>
        private static readonly Regex KeyIdPattern = new Regex(@"^[a-z0-9][a-z0-9\-]{0,31}$");
    }
}
