/*
 * Executing CloseCommand raises CloseEvent, so whoever subscribes to the event decides how the
 * dialog closes.
 */
using System;

using Livet;
using Reactive.Bindings;

namespace DalnoDex.Common.ViewModels
{
    public class AttentionViewModel : ViewModel
    {
        /// <summary>
        /// OKボタン押下コマンド
        /// </summary>
        public ReactiveCommand CloseCommand { get; } = new();

        public event CloseMethodDelegate? CloseEvent;

        public AttentionViewModel()
        {
            this.CloseCommand.Subscribe(x =>
            {
                // With no subscriber attached, executing the command does nothing.
                this.CloseEvent?.Invoke();
            });
        }
    }
}
