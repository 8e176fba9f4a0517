// Stand-in for Livet's ViewModel base (package not served here): change notification and a messenger.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Livet.Messaging;

namespace Livet
{
    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Messages raised here go to whoever listens to the messenger's Raised event.
        /// </summary>
        public InteractionMessenger Messenger { get; } = new InteractionMessenger();

        /// <summary>
        /// Without an argument the calling property's name is used.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
