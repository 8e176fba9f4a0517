using System;
using System.Windows;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Services.Users;
using Reactive.Bindings;

namespace DalnoDex.Common.ViewModels
{
    /// <summary>
    /// Finish screen: the finish message, a close button and, when the score may be shown, a
    /// score-report button.
    /// </summary>
    public class FinishViewModel : CommonViewModelBase
    {
        public delegate void ScoreReportMethodDelegate();
        public event ScoreReportMethodDelegate ScoreReportEvent;

        public event CloseMethodDelegate CloseEvent;

        public ReactiveProperty<string> Message { get; } = new ReactiveProperty<string>();

        public Visibility VisibilityScoreReportButton { get; }

        public ReactiveCommand ScoreReportCommand { get; } = new ReactiveCommand();

        public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();

        public FinishViewModel(Setting setting, UserAggregateService userService, bool isShowScore) : base(setting, userService)
        {
            // Fixed at construction; this property raises no change notification.
            VisibilityScoreReportButton = isShowScore ? Visibility.Visible : Visibility.Collapsed;
            // The commands only forward to the events, so with no subscriber a click does nothing.
            ScoreReportCommand.Subscribe(_ => ScoreReportEvent?.Invoke());
            CloseCommand.Subscribe(_ => CloseEvent?.Invoke());
        }

        public void Initialize()
        {
        }
    }
}
