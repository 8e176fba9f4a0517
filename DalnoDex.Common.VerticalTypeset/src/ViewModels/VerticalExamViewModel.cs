/*
 * Adapts the shared exam view model to the vertical layout. It derives the index button label from
 * VisibilityIndex, jumps to a question chosen in the progress list and moves between main
 * statements. It also clears the tablet display before finishing and turns a tablet disconnection
 * into a paused exam with an error dialog.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Windows;
using DalnoDex.Common.Models;
using DalnoDex.Common.Utils;
using DalnoDex.Common.ViewModels;
using DalnoDex.Common.VerticalTypeset.Models;
using DalnoDex.Common.VerticalTypeset.Utils;
using DalnoDex.Core.Domains.Logic;
using DalnoDex.Core.Exceptions;
using Reactive.Bindings;

namespace DalnoDex.Common.VerticalTypeset.ViewModels
{
    [ExcludeFromCodeCoverage]
    public class VerticalExamViewModel : ExamViewModel
    {
        public ReactiveProperty<string> ToggleIndexButtonLabel { get; set; }

        public VerticalExamViewModel(IExaminationLogic logic, BralaRelUserSetting userSetting) : base(logic)
        {
            UserSetting = userSetting;

            // Shows Text.button.toggle_index while the index is hidden and "もんだいへ" while it is
            // visible; repeats are suppressed and new subscribers get the current label.
            ToggleIndexButtonLabel = VisibilityIndex.Select(x => x != Visibility.Visible ? Text.button.toggle_index : "もんだいへ")
                .ToReactiveProperty(mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
        }

        public BralaRelUserSetting UserSetting { get; }

        public void ClickProgress(IndexItem indexItem)
        {
            Logic.Move(indexItem.QuestionIndex);
            // Resets the focus to index 0 after every jump.
            CurrentFocusIndex.Value = 0;
        }

        /// <summary>
        /// Where the logic has no next page, Next finishes and no page change follows to enable
        /// the buttons again, so they are not disabled for it.
        /// </summary>
        public override void Next()
        {
            if (Logic.IsNextable)
            {
                base.Next();
                return;
            }
            Logic.Next();
        }

        public void MoveNextMainStatement()
        {
            Logic.MoveNextMainStatement(true);
        }

        public void MoveBackMainStatement()
        {
            Logic.MoveBackMainStatement(true);
        }

        protected override void Finish()
        {
            // Runs synchronously before the base finish, opening the device briefly if it is
            // closed.
            TabletManager.ClearScreen();
            base.Finish();
        }

        public void TabletError()
        {
            // Only the first error is handled; nothing here resets _hasError, so later disconnects
            // are ignored.
            if (_hasError)
            {
                return;
            }

            _hasError = true;
            IsBusy.Value = true;
            Logic.Pause();
            MessageBoxUtil.Show(ExaminationDialogTypeExt.ErrorMessage(CbtExceptionType.DisconnectTabletError), "An Error", MessageBoxButton.OK, MessageBoxUtilStatus.Error);
            HandleErrorEvent();
        }
    }
}
