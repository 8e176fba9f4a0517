/*
 * Binds two either-or user settings, dominant hand and input method, to paired boolean properties
 * and saves through the user service on each change. Both handlers change and save the single
 * setting instance loaded here, so every save writes both fields. NextCommand only raises
 * NextEvent.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using DalnoDex.Common.Utils;
using DalnoDex.Common.VerticalTypeset.Services;
using DalnoDex.Common.VerticalTypeset.Utils;
using Reactive.Bindings;

namespace DalnoDex.FrontEnd.Zenledor.ViewModels
{
    public class UserSettingViewModel : Livet.ViewModel
    {
        public ReactiveCommand NextCommand { get; }

        public UserSettingViewModel(BralaRelUserService userService)
        {
            var setting = userService.LoadBralaRelUserSetting();

            NextCommand = new ReactiveCommand();
            NextCommand.Subscribe(x =>
            {
                NextEvent?.Invoke();
            });

            IsRighty = new ReactiveProperty<bool>(setting.DominantHandType == DominantHandType.Righty,
                mode: ReactivePropertyMode.Default);
            // ReactivePropertyMode.Default raises the current value on subscribe, so this handler
            // also runs once during construction and saves the loaded setting unchanged.
            IsRighty.Subscribe(x =>
            {
                setting.DominantHandType = x ? DominantHandType.Righty : DominantHandType.Lefty;
                userService.SaveBralaRelUserSetting(setting);
            });

            // IsLefty follows IsRighty one way. Its false seed is replaced at once by the negated
            // current value (Lefty gives IsRighty false and IsLefty true), but writing IsLefty
            // never reaches IsRighty or the saved setting. IsKana mirrors IsRoma the same way.
            IsLefty = IsRighty
                .Select(x => !x)
                .ToReactiveProperty(false, mode:ReactivePropertyMode.Default);

            IsRoma = new ReactiveProperty<bool>(setting.InputMethodType == InputMethodType.Roma,
                mode:ReactivePropertyMode.Default);

            IsRoma.Subscribe(x =>
            {
                setting.InputMethodType = x ? InputMethodType.Roma : InputMethodType.Kana;
                userService.SaveBralaRelUserSetting(setting);
            });

            IsKana = IsRoma
                .Select(x => !x)
                .ToReactiveProperty(false, mode:ReactivePropertyMode.Default);

            Url.Value = "https://media.example/engine/asset/movie/explanation.mp4";
        }

        public ReactiveProperty<string> Url { get; } = new ReactiveProperty<string>("https://media.example/engine/asset/movie/explanation.mp4", mode: ReactivePropertyMode.Default);

        public ReactiveProperty<bool> IsRighty { get; set; }
        public ReactiveProperty<bool> IsLefty { get; set; }

        public ReactiveProperty<bool> IsRoma { get; set; }
        public ReactiveProperty<bool> IsKana { get; set; }

        public event SettingMethodDelegate NextEvent;

        public void Initialize()
        {
        }
    }
}
