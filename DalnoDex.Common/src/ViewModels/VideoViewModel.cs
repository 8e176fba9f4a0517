/*
 * Holds a video path and a bindable remaining-time string, and turns each execution of NextCommand
 * into a NextEvent raised with this view model as the sender.
 */
using Reactive.Bindings;
using System;

namespace DalnoDex.Common.ViewModels
{
    public class VideoViewModel : ViewModelBase
    {
        public string VideoPath { get; }
        public ReactiveProperty<string> RemainTime { get; } = new ReactiveProperty<string>();
        public ReactiveCommand NextCommand { get; } = new ReactiveCommand();

        public VideoViewModel(string videoPath)
        {
            VideoPath = videoPath;
            // The null check means NextCommand does nothing when nothing is subscribed.
            NextCommand.Subscribe(x => NextEvent?.Invoke(this, System.EventArgs.Empty));
        }
        public event System.EventHandler NextEvent;

    }
}
