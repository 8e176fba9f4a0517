/*
 * Pairs a part string with a list of group statement IDs; pure data.
 */
using System.Collections.Generic;
namespace DalnoDex.Core.Models {
    public class PartItem {
        public string Part;
        public List<string> GroupStatementId;
    }
}
