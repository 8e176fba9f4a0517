/*
 * Exposes the consent screen's remaining-time text and turns consent or cancel clicks into
 * ConsentEvent or CancelEvent, which do nothing without subscribers.
 */
using Livet;
using Reactive.Bindings;

namespace DalnoDex.Common.ViewModels
{
    /// <summary>
    /// 同意画面 ViewModel
    /// </summary>
    public class ConsentViewModel : ViewModel
    {
        /// <summary>
        /// 残り時間
        /// </summary>
        public ReactiveProperty<string> RemainTime { get; } = new ReactiveProperty<string>();

        public event ConsentMethodDelegate? ConsentEvent;

        public event ConsentMethodDelegate? CancelEvent;

        /// <summary>
        /// This is a plain method rather than a command, so the caller invokes it directly.
        /// </summary>
        public void ClickConsent()
        {
            this.ConsentEvent?.Invoke();
        }

        public void ClickCancel()
        {
            this.CancelEvent?.Invoke();
        }
    }
}
