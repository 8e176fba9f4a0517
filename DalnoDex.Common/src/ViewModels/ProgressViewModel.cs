/*
 * Holds progress state for a progress view: current value, maximum, message, status, and an
 * optional skip action. Skipping can happen at most once, because the command disables itself by
 * setting Skipped.
 */
using Livet;
using Reactive.Bindings;
using System;
using System.Reactive.Linq;
using System.Windows;

namespace DalnoDex.Common.ViewModels
{
    public class ProgressViewModel : ViewModel
    {
        public ReactiveProperty<int> Progress { get; private set; }

        public ReactiveProperty<int> Maximum { get; private set; }

        public ReactiveProperty<string> Message { get; private set; }

        public ReactiveProperty<string> Status { get; private set; }

        /// <summary>
        /// Fixed at construction and not observable, so it cannot be toggled after the view binds.
        /// </summary>
        public Visibility Skippable { get; private set; }

        public ReactiveProperty<bool> Skipped { get; set; }

        public ReactiveCommand SkipCommand { get; set; }

        public delegate void SkipMethodDelegate();

        public event SkipMethodDelegate SkipEvent;

        public ProgressViewModel(bool skippable = false)
        {
            Progress = new ReactiveProperty<int>(0);
            // The maximum starts at 1, not 0, while the progress starts at 0.
            Maximum = new ReactiveProperty<int>(1);
            Message = new ReactiveProperty<string>("");
            Status = new ReactiveProperty<string>("");
            Skipped = new ReactiveProperty<bool>();
            Skippable = skippable ? Visibility.Visible : Visibility.Collapsed;
            // The command can execute only while Skipped is false. The first execution sets it
            // true, so SkipEvent fires at most once per instance.
            SkipCommand = Skipped.Select(x => !x).ToReactiveCommand();
            SkipCommand.Subscribe(x =>
            {
                Skipped.Value = true;
                SkipEvent?.Invoke();
            });
        }

        public void Initialize()
        {

        }
    }
}
