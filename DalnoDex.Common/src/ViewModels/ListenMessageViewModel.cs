
/*
 * Extends MessageViewModel with a shortcut action: calling ShortCut raises ShortCutEvent when a
 * handler is subscribed.
 */
namespace DalnoDex.Common.ViewModels
{
    public class ListenMessageViewModel : MessageViewModel
    {
        public delegate void ShortCutDelegate();
        public event ShortCutDelegate? ShortCutEvent;

        public void ShortCut()
        {
            this.ShortCutEvent?.Invoke();
        }
    }
}
