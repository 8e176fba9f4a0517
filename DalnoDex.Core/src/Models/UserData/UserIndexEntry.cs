/*
 * Pairs a file name with a hash string; plain data.
 */
namespace DalnoDex.Core.Models.UserData {
    public class UserIndexEntry {
        public string File { get; set; }
        public string Hash { get; set; }
    }
}
