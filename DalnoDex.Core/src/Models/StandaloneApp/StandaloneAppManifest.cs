/*
 * JSON manifest for a standalone app: where its executable sits, which data directories it uses,
 * and every ZIP entry with its SHA-256. The executable path and the data directory paths are
 * relative, and PublishedAt may be null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DalnoDex.Core.Models.StandaloneApp
{
    public class StandaloneAppManifest
    {
        [JsonProperty("app_name")] public string AppName { get; set; }
        [JsonProperty("key_id")] public string KeyId { get; set; }
        [JsonProperty("version")] public string Version { get; set; }
        [JsonProperty("published_at")] public DateTime? PublishedAt { get; set; }
        [JsonProperty("exe_relative_path")] public string ExeRelativePath { get; set; }
        [JsonProperty("data_dirs")] public List<StandaloneAppDataDir> DataDirs { get; set; }
        [JsonProperty("files")] public List<StandaloneAppFileEntry> Files { get; set; }
    }

    public class StandaloneAppDataDir
    {
        [JsonProperty("base")] public string Base { get; set; }   // 今は "AppData" のみを想定
        [JsonProperty("path")] public string Path { get; set; }   // CbtAppData 以下の相対
    }

    public class StandaloneAppFileEntry
    {
        [JsonProperty("path")] public string Path { get; set; }      // ZIP 内相対パス（疑似拡張子あり）
        [JsonProperty("sha256")] public string Sha256 { get; set; }  // 小文字16進
    }
}
