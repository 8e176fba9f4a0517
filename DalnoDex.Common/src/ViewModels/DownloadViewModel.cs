/*
 * Holds the download screen state. The Download and Back commands are forwarded as DownloadEvent
 * and BackedEvent, and the event handler's owner reports progress through DownloadedCount and
 * DownloadCount. IsDownloading is the only gate: both commands are disabled while it is true, so
 * the view cannot start a second download or go back until it is cleared.
 */
using System;
using System.Linq;
using System.Reactive.Linq;

using Reactive.Bindings;


namespace DalnoDex.Common.ViewModels
{
    public class DownloadViewModel : ViewModelBase
    {
        public delegate void DownloadMethodDelegate();
        public event DownloadMethodDelegate? DownloadEvent;

        public ReactiveProperty<Boolean> IsDownloading { get; }

        /// <summary>
        /// The setters are private, but Value can still be set from outside, so the owner updates
        /// both values to show progress.
        /// </summary>
        public ReactiveProperty<int> DownloadedCount { get; private set; }
        public ReactiveProperty<int> DownloadCount { get; private set; }
        public ReactiveCommand BackCommand { get; private set; }
        public delegate void BackedMethodDelegate();
        /// <summary>
        /// Raised with a null check like the other events, so Back with no subscriber does nothing.
        /// </summary>
        public event BackedMethodDelegate BackedEvent;

        public ReactiveCommand DownloadCommand { get; }

        public DownloadViewModel()
        {
            this.IsDownloading = new ReactiveProperty<bool>(false);

            this.DownloadedCount = new ReactiveProperty<int>(0);
            // Progress starts at 0 of 1.
            this.DownloadCount = new ReactiveProperty<int>(1);

            // Download and Back are both disabled while IsDownloading is true. Nothing here sets
            // it, so the DownloadEvent handler must set and clear it.
            this.DownloadCommand = this.IsDownloading.Select(x => !x).ToReactiveCommand();
            this.DownloadCommand.Subscribe(_ =>
            {
                this.DownloadEvent?.Invoke();
            });

            this.BackCommand = this.IsDownloading.Select(x => !x).ToReactiveCommand();
            this.BackCommand.Subscribe(_ =>
            {
                this.BackedEvent?.Invoke();
            });
        }

        /// <summary>
        /// Empty, so calling it has no effect.
        /// </summary>
        public void Initialize()
        {

        }
    }
}
