/*
 * Groups three lists of file-and-hash entries: responses, sounds and logs.
 */
using System.Collections.Generic;
namespace DalnoDex.Core.Models.UserData {
    public class UserIndex {
        public List<UserIndexEntry> Responses { get; set; }
        public List<UserIndexEntry> Sounds { get; set; }
        public List<UserIndexEntry> Logs { get; set; }
    }
}
