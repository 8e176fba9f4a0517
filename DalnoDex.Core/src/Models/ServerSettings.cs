/*
 * Loads the shared Default from a JSON file, or builds one with a default UDP port when the file
 * is absent. FilePath is JsonIgnore, so Load assigns it after deserializing for Save to use.
 */
using System;
using DalnoDex.Core.Utils;
using Newtonsoft.Json;
using System.IO;
namespace DalnoDex.Core.Models {
    public class ServerSettings {
        [JsonIgnore]
        public string FilePath { get; set; }
        public int UdpPort { get; set; }
        public static ServerSettings Default;
        public static void Load(string filePath, int defaultUdpPort) {
            if (filePath is null) throw new ArgumentNullException(nameof(filePath));
            Default =
                File.Exists(filePath)
                ? JsonConvert.DeserializeObject<ServerSettings>(FileUtil.ReadAllText(filePath))
                : new ServerSettings(defaultUdpPort);

            Default.FilePath = filePath;
        }
        public ServerSettings(int defaultUdpPort) {
            // Non-positive ports fall back to 8080: 0 or -1 give 8080, while 9000 stays 9000.
            UdpPort = defaultUdpPort > 0 ? defaultUdpPort : 8080;
        }
        public void Save() => FileUtil.WriteAllText(FilePath, JsonConvert.SerializeObject(Default));
    }
}
