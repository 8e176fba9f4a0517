/*
 * Free-text answer; it counts as answered only when Value is non-empty, with Temporary ignored for
 * that test.
 */
namespace DalnoDex.Core.Models.UserResponse {
    public class InputUserResponse : UserResponseBase {
        public string Value { get; set; }
        public string Temporary { get; set; }
        public override bool IsAnswered {
            get {
                if (!string.IsNullOrEmpty(Value)) return true;
                return false;
            }
        }
    }
}
