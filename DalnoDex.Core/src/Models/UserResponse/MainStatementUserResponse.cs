/*
 * Holds the state for one statement: its order, time, attendance, mark flag and list of answer
 * objects. Only Marked raises PropertyChanged; the other members change silently. UserResponses is
 * fixed at construction and serialized under the JSON name Answers.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DalnoDex.Core.Annotations;
using Newtonsoft.Json;
namespace DalnoDex.Core.Models.UserResponse {
    public class MainStatementUserResponse : System.ComponentModel.INotifyPropertyChanged {
        private bool _marked;
        public int ResponseIndex;
        public bool Attend;
        public string StatementId;
        /// <summary>
        /// The list is kept by reference, so later changes made through the caller's list show up
        /// here.
        /// </summary>
        public MainStatementUserResponse(List<IUserResponse> userResponses) {
            UserResponses = userResponses;
        }
        public int Order { get; set; }
        public double Time { get; set; }
        public bool Marked {
            get => _marked;
            set {
                _marked = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Goes through the Marked setter, so toggling also notifies listeners.
        /// </summary>
        public void ToggleMark() {
            Marked = !Marked;
        }
        [JsonProperty(PropertyName = "Answers")]
        public List<IUserResponse> UserResponses { get; private set; }
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
