/*
 * Runs a list of checkers one at a time and reports the combined outcome through events. The
 * constructor that takes a list wraps each checker in a ReactiveProperty so the view can refresh
 * item by item, and wires NextCommand to ClickNextEvent. Check waits one second, then runs each
 * checker with a 100 ms pause between them. CompletedEvent fires only if every checker's Result is
 * true; otherwise FailedEvent fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

using DalnoDex.Core.Services.Users;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Domains.Checkers;

using Reactive.Bindings;
using System.Threading.Tasks;

namespace DalnoDex.Common.ViewModels
{
    public class ClientCheckViewModel : ViewModelBase
    {
        public delegate void CompletedMethodDelegate();
        public event CompletedMethodDelegate? CompletedEvent;

        public delegate void FailedMethodDelegate();
        public event FailedMethodDelegate? FailedEvent;

        public List<ReactiveProperty<IChecker>>? CheckerList { get; set; }

        public ReactiveProperty<String> Title { get; } = new();

        public ReactiveProperty<String> Message { get; } = new();

        public ReactiveProperty<bool> HasError { get; } = new(false);

        public ReactiveProperty<bool> HasWarning { get; } = new(false);

        public ReactiveProperty<System.Windows.Media.Brush> StatusColorBrush { get; } = new();

        public ReactiveCommand NextCommand { get; } = new();

        public delegate void ClickNextMethodDelegate();
        public event ClickNextMethodDelegate? ClickNextEvent;

        public ClientCheckViewModel()
        {
        }


        public ClientCheckViewModel(List<IChecker> checkers)
        {
            // CheckerをReactivePropertyに変換してListに格納
            this.CheckerList = checkers.Select(x => new ReactiveProperty<IChecker>(x)).ToList();
            
            this.NextCommand.Subscribe(_ => 
            {
                ClickNextEvent?.Invoke(); 
                return;
            });
        }

        /// <summary>
        /// Needs CheckerList to be set, which only the list-taking constructor does. Being async
        /// void, the caller cannot await it.
        /// </summary>
        public async void Check() {
            bool result = true;
            await Task.Delay(1000);
            // 全てのチェッカーを実行する
            foreach (var reactiveChecker in CheckerList)
            {
                reactiveChecker.Value.Check();
                // The wrapped checker is the same reference after Check mutates it, so no change
                // notification would be raised without forcing one.
                reactiveChecker.ForceNotify();
                    
                // One failure marks the whole run failed, but the loop keeps going so every
                // checker still runs.
                if (!reactiveChecker.Value.Result)
                {
                    result = false;
                }

                await Task.Delay(100);
            }
            if (result)
            {
                CompletedEvent?.Invoke();
            }
            else
            {
                FailedEvent?.Invoke();
            }
        }
    }
}
