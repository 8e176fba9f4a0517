/*
 * Tracks a question made of several statement responses, counting elapsed time in whole units and
 * spreading it evenly over them. IncrementElapsedTime and ClearElapsedTime are the only ways to
 * change the count, and each change rewrites every child's Time. Marked raises PropertyChanged;
 * Attend and Order do not.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DalnoDex.Core.Annotations;
namespace DalnoDex.Core.Models.UserResponse {
    public class QuestionUserResponse : System.ComponentModel.INotifyPropertyChanged {
        private int _elapsedTime;
        private bool _marked;
        public QuestionUserResponse(List<MainStatementUserResponse> mainStatementUserResponses) {
            MainStatementUserResponses = mainStatementUserResponses;
        }
        public void IncrementElapsedTime() {
            ElapsedTime += 1;
        }
        public void ClearElapsedTime() {
            ElapsedTime = 0;
        }
        public List<MainStatementUserResponse> MainStatementUserResponses { get; private set; }
        public int ElapsedTime {
            get => _elapsedTime;
            private set {
                _elapsedTime = value;
                foreach (var m in MainStatementUserResponses) {
                    // Each child gets an equal share rounded to three decimals: 10 over 3 children
                    // gives 3.333 each. An empty list skips the loop entirely.
                    m.Time = Math.Round((double)_elapsedTime / MainStatementUserResponses.Count, 3);
                }
            }
        }
        public bool Marked {
            get => _marked;
            set {
                _marked = value;
                OnPropertyChanged();
            }
        }
        public bool Attend { get; set; }
        public int Order { get; set; }
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
