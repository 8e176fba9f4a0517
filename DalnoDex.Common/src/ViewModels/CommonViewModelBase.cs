/*
 * Holds the font size and volume state shared by view models. It is seeded from a system Setting
 * and a per-user UserSetting loaded through IUserService. The constructor links the slider, the
 * selected font item and the volume commands, and each change to the selected item or the volume
 * is saved through the same service straight away. Font size moves from the slider to
 * FontSizeSelectedItem, then to the saved index and on to ChangeFontSize, which writes an
 * application-level resource. With a null setting, only the volume part is set up.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;

using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Services.Users;
using DalnoDex.Core.Utils;

using Reactive.Bindings;

namespace DalnoDex.Common.ViewModels
{
    public class CommonViewModelBase : ViewModelBase {

        /// <summary>
        /// 文字サイズ変更用Slider変更イベント
        /// </summary>
        public ReactiveProperty<int> FontSizeSliderValue { get; } = new(3);
      
        /// <summary>
        /// Stays null when the constructor is given a null setting.
        /// </summary>
        public Setting? Setting { get; private set; }

        /// <summary>
        /// Reads through Setting without a null check, so it needs a non-null setting from the
        /// constructor.
        /// </summary>
        public TextSetting Text { get { return this.Setting.Text; } }
        
        /// <summary>
        /// Holds one item per entry of setting.Text.label.font_sizes, kept in that collection's
        /// enumeration order, and a position in this list is the saved FontSizeIndex.
        /// </summary>
        public ReactiveProperty<ObservableCollection<FontSizeItem>> FontSizeItems { get; private set; }

        public ReactiveProperty<FontSizeItem> FontSizeSelectedItem { get; private set; }
        
        public ReactiveCommand VolumeUpCommand { get; private set; }
        
        public ReactiveCommand VolumeDownCommand { get; private set; }
        public ReactiveProperty<int> Volume { get; private set; }

        public CommonViewModelBase(Setting setting, IUserService userService)
        {
            // ユーザー固有の設定を読み込み
            UserSetting userSetting = userService.LoadUserSetting();

            // FontSizeItems and FontSizeSelectedItem are created only inside this block, so they
            // stay null when setting is null.
            if (setting != null) {
                // システム設定ファイルから必要な情報を抽出
                this.Setting = setting;
                // ユーザー設定はシステム設定の値を優先する
                // システム設定でのFontSizeIndexは0～4の数値
                userSetting.FontSizeIndex = setting.Exam.FontSizeIndex;
                // ユーザ設定はシステム設定の値を初期設定とする
                this.FontSizeSliderValue.Value = userSetting.FontSizeIndex + 1;

                this.FontSizeItems = new ReactiveProperty<ObservableCollection<FontSizeItem>>();
                ObservableCollection<FontSizeItem> items = new();
                // Order matters here, because the system FontSizeIndex and the slider value minus
                // one both index into this list. ElementAt throws when an index is past its end,
                // so slider 3 selects the third entry and needs at least three entries.
                foreach (var item in setting.Text.label.font_sizes)
                {
                    items.Add(new FontSizeItem(item.Key, item.Value));
                }
                this.FontSizeItems.Value = items;
                this.FontSizeSelectedItem = new ReactiveProperty<FontSizeItem>();
                // ユーザー設定に既に設定が保存されている場合、その値を設定
                this.FontSizeSelectedItem.Value = items.ElementAt(userSetting.FontSizeIndex);
                // ReactiveProperty emits its current value on subscribe, so this saves the user
                // setting and applies the font size once during construction.
                this.FontSizeSelectedItem.Subscribe(x =>
                {
                    // IndexOf gives -1 for an item that is not in items.
                    userSetting.FontSizeIndex = items.IndexOf(x);
                    // Saves on every selection change, including the emission made when the
                    // subscription is created.
                    userService.SaveUserSetting(userSetting);
                    this.ChangeFontSize();
                });

                // 文字サイズ変更用Sliderの値の変更時
                this.FontSizeSliderValue.Subscribe(x => 
                {
                    // 選択項目の変更は文字サイズ保存時に行われる
                    this.FontSizeSelectedItem.Value = items.ElementAt(x - 1);
                });
            }

            // Volume is set up whether or not a setting was given, starting from the user's saved
            // value.
            this.Volume = new ReactiveProperty<int>();
            this.Volume.Value = userSetting.Volume;

            // ボリューム調整用のコマンド
            this.VolumeUpCommand = this.Volume.Select(x => x < 100).ToReactiveCommand();
            // Each press adds 10 and saves at once. Up is enabled only while Volume is below 100,
            // so going from 90 gives 100 and then disables it.
            this.VolumeUpCommand.Subscribe(_ =>
            {
                this.Volume.Value += 10;
                userSetting.Volume = this.Volume.Value;
                userService.SaveUserSetting(userSetting);
            });

            this.VolumeDownCommand = this.Volume.Select(x => x > 10).ToReactiveCommand();
            // Down is enabled only above 10, so going from 20 gives 10 and then disables it; each
            // press saves immediately.
            this.VolumeDownCommand.Subscribe(_ =>
            {
                this.Volume.Value -= 10;
                userSetting.Volume = this.Volume.Value;
                userService.SaveUserSetting(userSetting);
            });
        }

        /// <summary>
        /// Uses FontSizeSelectedItem, which exists only when a setting was given. It is called from
        /// the selection subscription and updates the application-level ExaminationTextFontSize
        /// resource.
        /// </summary>
        public void ChangeFontSize()
        {
            Logger.Info("ChangeFontSize()");
            // The key does not always equal the applied size: size18 sets 20.0 and size20 sets
            // 24.0. An unknown key leaves the resource unchanged.
            if (this.FontSizeSelectedItem.Value.Key == "size12")
            {
                Application.Current.Resources["ExaminationTextFontSize"] = 12.0;
            }
            if (this.FontSizeSelectedItem.Value.Key == "size14")
            {
                Application.Current.Resources["ExaminationTextFontSize"] = 14.0;
            }
            if (this.FontSizeSelectedItem.Value.Key == "size16")
            {
                Application.Current.Resources["ExaminationTextFontSize"] = 16.0;
            }
            if (this.FontSizeSelectedItem.Value.Key == "size18")
            {
                Application.Current.Resources["ExaminationTextFontSize"] = 20.0;
            }
            if (this.FontSizeSelectedItem.Value.Key == "size20")
            {
                Application.Current.Resources["ExaminationTextFontSize"] = 24.0;
            }
        }
        /// <summary>
        /// The view shows Name through ToString, and ChangeFontSize matches on Key.
        /// </summary>
        public class FontSizeItem
        {
            /// <summary>
            /// key is the string ChangeFontSize compares against, and name is the display text
            /// taken from the font_sizes entry.
            /// </summary>
            public FontSizeItem(string key, string name)
            {
                this.Key = key;
                this.Name = name;
            }

            override public string ToString()
            {
                return this.Name;
            }
            public string Key { get; set; }

            public string Name { get; private set; }
        }
    }
}
