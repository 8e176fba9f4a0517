/*
 * Holds client connection settings and persists one shared instance, Default, as JSON. Load needs
 * FilePath set first; a missing file yields a fresh instance, and Save writes Default back. In
 * MasterMode, BaseUrl and IsEmpty look only at MasterBaseUrl; otherwise they use Ip, Port and
 * Path.
 */
using DalnoDex.Core.Utils;
using Newtonsoft.Json;
using System.IO;
namespace DalnoDex.Core.Models {
    public class ClientSettings {
        public string Ip;
        public string Port;
        public string Path = "/api";
        public string MasterBaseUrl;
        public bool MasterMode;
        public string MasterModeMacAddress;
        public static ClientSettings Default;
        public string BaseUrl() {
            if (MasterMode) return MasterBaseUrl;
            var path = Path;
            if (path.EndsWith("/"))
                path = path.Substring(0, path.Length - 1);
            if (!path.StartsWith("/"))
                path = "/" + path;
            return "http://" + Ip + ":" + Port + path;
        }
        public bool IsEmpty() {
            if (MasterMode) return string.IsNullOrEmpty(MasterBaseUrl);
            return string.IsNullOrWhiteSpace(Ip) || string.IsNullOrEmpty(Port) || string.IsNullOrWhiteSpace(Path);
        }
        public static string DefaultEngineName { get; set; }
        public static string OrgBaseUrl { get; set; }
        public static string DefaultBaseUrl { get; set; }
        public static string FilePath { get; set; }
        public static void Load() {
            if (FilePath is null) return;
            if (!File.Exists(FilePath)) {
                Default = new ClientSettings();
                return;
            }
            var json = FileUtil.ReadAllText(FilePath);
            Logger.Info("Read=" + json);
            Default = JsonConvert.DeserializeObject<ClientSettings>(json);
        }
        public static void Save() => FileUtil.WriteAllText(FilePath, JsonConvert.SerializeObject(Default));
    }
}
