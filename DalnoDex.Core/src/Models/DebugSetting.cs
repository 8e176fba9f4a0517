/*
 * Plain holder for a single base URL string, with no logic attached.
 */
namespace DalnoDex.Core.Models {
    public class DebugSetting {
        public string BaseUrl;
    }
}
