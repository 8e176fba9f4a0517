/*
 * Carries a single integer status field and nothing else.
 */
namespace DalnoDex.Core.Models {
    public class ResponseBase {
        public int Status;
    }
}
