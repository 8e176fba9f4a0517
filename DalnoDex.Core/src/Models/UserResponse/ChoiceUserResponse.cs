/*
 * Wraps one choice as a bindable checkbox over its parent's shared Choices list. Reading Checked
 * tests membership; writing adds or removes the choice ID under the parent's lock and raises
 * PropertyChanged. Parent must be assigned before Checked is used.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using DalnoDex.Core.Annotations;
using DalnoDex.Core.Utils;
namespace DalnoDex.Core.Models.UserResponse {
    public class ChoiceUserResponse : System.ComponentModel.INotifyPropertyChanged {
        private readonly Examination.Choice _choice;
        public ChoicesUserResponse Parent;
        public ChoiceUserResponse(Examination.Choice choice) {
            _choice = choice;
        }
        public bool Checked {
            get {
                if (Parent.Choices == null) return false;
                return Parent.Choices.Contains(_choice.Id);
            }
            set {
                lock (Parent.LockObject) {
                    // When the parent is not Changeable, the write is logged and dropped without
                    // raising PropertyChanged.
                    if (!Parent.Changeable) {
                        Logger.Info("Add=" + _choice.Id + ", Blocked for not Changeable.");
                        return;
                    }
                    if (value) {
                        Logger.Info($"Add={_choice.Id}, ParentStatementId={Parent.ParentStatementId}, Order={Parent.Order}");
                        Parent.Choices.Add(_choice.Id);
                        // Distinct removes a duplicate if the ID was already present, e.g. [a, b]
                        // plus b becomes [a, b, b] then [a, b]; it also replaces the list
                        // instance.
                        Parent.Choices = Parent.Choices.Distinct().ToList();
                    }
                    else {
                        Logger.Info($"Remove={_choice.Id}, ParentStatementId={Parent.ParentStatementId}, Order={Parent.Order}");
                        Parent.Choices.Remove(_choice.Id);
                    }
                    OnPropertyChanged();
                }
            }
        }
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
