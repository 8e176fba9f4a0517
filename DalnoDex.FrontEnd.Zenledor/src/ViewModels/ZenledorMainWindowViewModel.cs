/*
 * Main window view model that turns preview key presses into paging of a vertical exam shown as
 * the current content; keys are ignored for any other content.
 */
using DalnoDex.Common.ViewModels;
using DalnoDex.Common.VerticalTypeset.ViewModels;
using Reactive.Bindings;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;

namespace DalnoDex.FrontEnd.Zenledor.ViewModels
{
    public class ZenledorMainWindowViewModel : MainWindowViewModel
    {
        public ReactiveProperty<string> Title { get; } = new ReactiveProperty<string>();

        public ZenledorMainWindowViewModel()
        {
            WindowState = new ReactiveProperty<WindowState>();
            WindowStyle = new ReactiveProperty<WindowStyle>();
            ResizeMode = new ReactiveProperty<ResizeMode>();

            // The parameter is cast to KeyEventArgs, which the window passes from its
            // PreviewKeyDown. Left moves to the next main statement and Right moves back. Tab
            // moves next and Shift+Tab moves back, with Shift read from the current keyboard
            // state. Marking the event handled stops it routing further, so these keys neither
            // move focus nor reach the focused control.
            PreviewKeyDownCommand.Subscribe(x =>
            {
                var ke = (KeyEventArgs)x;
                var model = CurrentContent as VerticalExamViewModel;
                if(model == null)
                {
                    return;
                }
                if (ke.Key == Key.Left)
                {
                    model.MoveNextMainStatement();
                    ke.Handled = true;
                }

                if (ke.Key == Key.Right)
                {
                    model.MoveBackMainStatement();
                    ke.Handled = true;
                }

                if (ke.Key == Key.Tab)
                {
                    if(Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) == false)
                    {
                        model.MoveNextMainStatement();
                    }
                    else
                    {
                        model.MoveBackMainStatement();
                    }
                    ke.Handled = true;
                }
            });
        }

        public override void Initialize()
        {

        }

        public ReactiveProperty<ResizeMode> ResizeMode { get; set; }
    }
}
