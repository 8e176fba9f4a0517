/*
 * JSON contracts, mapped through snake_case names, for a list of standalone apps and for the
 * response wrapping that list. Each definition has a string version, a download URL, a ZIP SHA-256
 * and a launch argument template. The payload, in contrast, has an integer version.
 */
using DalnoDex.Core.Clients;
using DalnoDex.Core.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DalnoDex.Core.Models.StandaloneApp
{
    public class StandaloneAppDefinition
    {
        [JsonProperty("app_name")] public string AppName { get; set; }
        [JsonProperty("display_name")] public string DisplayName { get; set; }
        [JsonProperty("key_id")] public string KeyId { get; set; }
        [JsonProperty("version")] public string Version { get; set; }
        [JsonProperty("download_url")] public string DownloadUrl { get; set; }
        [JsonProperty("zip_sha256")] public string ZipSha256 { get; set; }
        [JsonProperty("launch_args_template")] public List<string> LaunchArgsTemplate { get; set; }
    }

    public class StandaloneAppListPayload
    {
        [JsonProperty("version")] public int Version { get; set; }
        /// <summary>
        /// Nullable, so a missing or null published_at deserializes without error.
        /// </summary>
        [JsonProperty("published_at")] public DateTime? PublishedAt { get; set; }
        [JsonProperty("apps")] public List<StandaloneAppDefinition> Apps { get; set; }
    }

    /// <summary>
    /// The list arrives as a string in Data, described by hash, encryption, compression and key
    /// fields. Status has no JsonProperty, so Json.NET matches it by name without regard to case.
    /// </summary>
    public class StandaloneAppListResponse : ICbtResponse, IDataResponse
    {
        public string Status { get; set; }
        [JsonProperty("data")] public string Data { get; set; }
        [JsonProperty("data_hash")] public string DataHash { get; set; }
        [JsonProperty("encrypted")] public int Encrypted { get; set; }
        [JsonProperty("nohash")] public int Nohash { get; set; }
        [JsonProperty("images")] public string Images { get; set; }
        [JsonProperty("sounds")] public string Sounds { get; set; }
        [JsonProperty("compression")] public string Compression { get; set; }
        [JsonProperty("key_id")] public string KeyId { get; set; }
    }
}
