/*
 * Base for answer types, supplying order, parent ID and a Changeable flag guarded by LockObject,
 * the same lock that choice edits take.
 */
namespace DalnoDex.Core.Models.UserResponse {
    public abstract class UserResponseBase : IUserResponse {
        public int Type { get; set; }
        public abstract bool IsAnswered { get; }
        public int Order { get; set; }
        private bool _changeable = true;
        public object LockObject = new object();
        public bool Changeable {
            get => _changeable;
            set {
                lock (LockObject) {
                    _changeable = value;
                }
            }
        }
        public string ParentStatementId { get; set; }
    }
}
