/*
 * Holds one shared colour style for the whole WPF application and applies it by swapping a colour
 * resource dictionary in the application's merged dictionaries. Setting ColorStyle on the Current
 * instance triggers the swap and then raises PropertyChanged so bindings can react.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using DalnoDex.Core.Annotations;
using DalnoDex.Core.Models;

namespace DalnoDex.Core.Services.Application
{
    /// <summary>
    /// グローバル色反転テーマ制御のためのクラス
    /// </summary>
    public class ColorInverseService : INotifyPropertyChanged
    {
        /// <summary>
        /// シングルトンクラス
        /// </summary>
        public static ColorInverseService Current { get; } = new ColorInverseService();

        /// <summary>
        /// 現在の色反転テーマ
        /// </summary>
        private ColorStyles _colorStyle;
        /// <summary>
        /// テーマ リソースを獲得または設定する
        /// このプロパティを設定するとリソースが即座に読み込まれます
        /// </summary>
        public ColorStyles ColorStyle
        {
            get => this._colorStyle;
            set
            {
                // Returning early on an unchanged value avoids reloading the dictionary and
                // sending a redundant change notification.
                if (value == this._colorStyle)
                    return;

                this._colorStyle = value;

                // Only Normal and Inverse load resources; any other value is stored and announced
                // without touching the merged dictionaries.
                if (this._colorStyle == ColorStyles.Normal)
                    this.ForceNormal();
                if (this._colorStyle == ColorStyles.Inverse)
                    this.ForceInverse();

                this.OnPropertyChanged();
            }
        }


        /// <summary>
        /// 現在の ColorStyle を返却します
        /// </summary>
        public static ColorStyles GetCurrentColorStyle()
        {
            return Current.ColorStyle;
        }


        /// <summary>
        /// 標準表示に切り替えます
        /// </summary>
        public void ForceNormal()
        {
            // Clearing first keeps matching dictionaries from piling up; adding at the end of the
            // collection lets this dictionary's keys override same-named keys in earlier merged
            // dictionaries.
            this.Clear();

            var normal = new ResourceDictionary
            {
                Source = new Uri("/DalnoDex.Common;component/Styles/Styles.Colors.Normal.xaml",
                    UriKind.RelativeOrAbsolute)
            };

            // This needs a running WPF Application, since Application.Current supplies the
            // resource collection.
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(normal);
        }

        /// <summary>
        /// 反転表示に切り替えます
        /// </summary>
        private void ForceInverse()
        {
            this.Clear();

            var inverse = new ResourceDictionary
            {
                Source = new Uri("/DalnoDex.Common;component/Styles/Styles.Colors.Inverse.xaml",
                    UriKind.RelativeOrAbsolute)
            };

            System.Windows.Application.Current.Resources.MergedDictionaries.Add(inverse);
        }

        /// <summary>
        /// 現在のテーマをクリアします
        /// </summary>
        public void Clear()
        {
            // Matches are collected first and removed afterwards, because removing items while
            // enumerating the collection would throw.
            var removed = new List<ResourceDictionary>();

            foreach (ResourceDictionary dictionary in System.Windows.Application.Current.Resources.MergedDictionaries)
            {
                // Matching is by substring of the Source URI, so only entries whose path contains
                // "Colors.Normal" are removed.
                if (dictionary.Source.ToString().Contains("Colors.Normal"))
                    removed.Add(dictionary);
            }


            foreach (ResourceDictionary dictionary in removed)
            {
                System.Windows.Application.Current.Resources.MergedDictionaries.Remove(dictionary);
            }
        }

        #region INotifyPropertyChangedのインターフェース

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the null-conditional call does nothing; from the setter,
            // CallerMemberName supplies "ColorStyle".
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
