/*
 * Holds the paging, zoom and per-page ink state shared by PDF book controls, and leaves the
 * drawing to a derived class through the Render override and the template-part properties. Setting
 * Source to a PdfSetting loads every PDF in it as one continuous page sequence, builds the jump
 * tabs and shows the first page. ShowPdf is the single entry for page changes. It saves the ink
 * strokes of the old page into Logic.InkDataMap, switches the page index, restores the strokes
 * stored for the new page and then renders. Changing Logic moves the strokes the same way between
 * the old and the new logic object.
 */
using DalnoDex.Common.Utils;
using DalnoDex.Core.Domains.Logic;
using DalnoDex.Core.Models.Setting;
using PdfiumViewer;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace DalnoDex.Common.Controls
{
    public class PdfBookControlBase : UserControl
    {
        /// <summary>
        /// One jump tab. Every tab shares the same command, which passes the tab back so its page
        /// can be shown.
        /// </summary>
        public class TabItem : System.ComponentModel.INotifyPropertyChanged
        {
            // 表示テキスト
            public string Name { get; set; }
            /// <summary>
            /// This is a 0-based index across all loaded PDFs, not within one document.
            /// </summary>
            public int Page { get; set; }
            public ICommand Command { get; set; }
            public Style Style { get; set; }
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            public virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
            {
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #region Source
        public object Source
        {
            get => GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source",
                typeof(object),
                typeof(PdfBookControlBase),
                new PropertyMetadata(null, new PropertyChangedCallback(OnSourceChangedStatic)));

        private static void OnSourceChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PdfBookControlBase)d).OnSourceChanged(e);
        }

        protected virtual void OnSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            // The strokes of the page currently shown are saved before a new source replaces the
            // documents and resets the page index.
            SaveCurrentStrokes(this.Logic);

            if (e.NewValue is PdfSetting setting)
            {
                LoadPdf(setting);
            }
        }
        #endregion

        #region PdfDirection
        public PdfDirection PdfDirection
        {
            get => (PdfDirection)GetValue(PdfDirectionProperty);
            set => SetValue(PdfDirectionProperty, value);
        }

        public static readonly DependencyProperty PdfDirectionProperty =
            DependencyProperty.Register("PdfDirection",
                typeof(PdfDirection),
                typeof(PdfBookControlBase),
                new PropertyMetadata(PdfDirection.RightToLeft, new PropertyChangedCallback(OnPdfDirectionChangedStatic)));

        private static void OnPdfDirectionChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PdfBookControlBase)d).OnPdfDirectionChanged();
        }

        protected virtual void OnPdfDirectionChanged()
        {
            // RightToLeft puts Next on the right with a normal slider, and LeftToRight mirrors
            // both. The callback runs only when the value changes, so the default RightToLeft
            // leaves the initial XAML layout as it is.
            switch (PdfDirection)
            {
                case PdfDirection.RightToLeft:  
                    NextButtonCtrl.HorizontalAlignment = HorizontalAlignment.Right;
                    BackButtonCtrl.HorizontalAlignment = HorizontalAlignment.Left;
                    PageSliderCtrl.IsDirectionReversed = false;
                    break;
                case PdfDirection.LeftToRight:  
                    NextButtonCtrl.HorizontalAlignment = HorizontalAlignment.Left;
                    BackButtonCtrl.HorizontalAlignment = HorizontalAlignment.Right;
                    PageSliderCtrl.IsDirectionReversed = true;
                    break;
            }
        }
        #endregion

        #region Logic
        public IExaminationLogic Logic
        {
            get => (IExaminationLogic)GetValue(LogicProperty);
            set => SetValue(LogicProperty, value);
        }

        public static readonly DependencyProperty LogicProperty =
            DependencyProperty.Register("Logic",
                typeof(IExaminationLogic),
                typeof(PdfBookControlBase),
                new PropertyMetadata(null, new PropertyChangedCallback(OnLogicChangedStatic)));

        private static void OnLogicChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PdfBookControlBase)d).OnLogicChanged(e);
        }

        protected virtual void OnLogicChanged(DependencyPropertyChangedEventArgs e)
        {
            // Strokes on screen belong to the previous logic object, so they are saved there
            // before the new object's strokes for the same page are loaded.
            SaveCurrentStrokes(e.OldValue as IExaminationLogic);
            RestoreCurrentStrokes();
        }
        #endregion

        #region IsDisableImageScaling

        public bool IsDisableImageScaling
        {
            get => (bool)GetValue(IsDisableImageScalingProperty);
            set => SetValue(IsDisableImageScalingProperty, value);
        }

        public static readonly DependencyProperty IsDisableImageScalingProperty =
            DependencyProperty.Register("IsDisableImageScaling",
                typeof(bool),
                typeof(PdfBookControlBase),
                new PropertyMetadata((PropertyChangedCallback)null));

        #endregion

        #region UserScale
        private double _userScale = 100;
        public double UserScale
        {
            get => _userScale;
            protected set
            {
                // Any value is clamped to the 50 to 400 range. For example, 30 becomes 50 and 420
                // becomes 400.
                _userScale = Math.Max(50, value);
                _userScale = Math.Min(400, _userScale);
            }
        }
        #endregion

        #region TemplateParts
        /// <summary>
        /// A derived class must override each of these, because the base class reaches its controls
        /// only through them.
        /// </summary>
        protected virtual Slider PageSliderCtrl => throw new NotSupportedException();
        protected virtual Button NextButtonCtrl => throw new NotSupportedException();
        protected virtual Button BackButtonCtrl => throw new NotSupportedException();
        protected virtual InkCanvas InkCanvasCtrl => throw new NotSupportedException();
        protected virtual ScrollViewer ScrollViewerCtrl => throw new NotSupportedException();
        protected virtual Grid ImageCanvasCtrl => throw new NotSupportedException();
        protected virtual Grid TabsLeftBorderCtrl => throw new NotSupportedException();
        protected virtual Border TabsBottomBorderCtrl => throw new NotSupportedException();
        protected virtual ItemsControl TabsLeftCtrl => throw new NotSupportedException();
        protected virtual ItemsControl TabsBottomCtrl => throw new NotSupportedException();
        #endregion

        #region 内部変数
        // 現在表示しているPDFのインデックス
        protected int _pageIndex;
        // 表示中のPDF
        protected List<PdfDocument> _pdfDocumentList;
        /// <summary>
        /// Holds cumulative end pages per document. For documents of 10, 5 and 8 pages, the list is
        /// [10, 15, 23], and its last entry is the total page count.
        /// </summary>
        protected List<int> _pageCountList;
        // 画像の解像度倍率
        protected int _resolutionScale;
        #endregion

        #region Utility
        /// <summary>
        /// Returns the first document whose cumulative end is greater than i. With [10, 15, 23],
        /// index 12 maps to the second document, and an index of 23 or more returns null.
        /// </summary>
        protected PdfDocument PdfDocument(int i) 
        {
            for (int documentIndex = 0; documentIndex < _pageCountList.Count; documentIndex++)
            {
                int p = _pageCountList[documentIndex];
                if (i < p)
                {
                    return _pdfDocumentList[documentIndex];
                }
            }
            return null;
        }

        /// <summary>
        /// Turns a global index into a page within its document. With [10, 15, 23], index 12 gives
        /// 12 - 10 = 2. An index past the total throws.
        /// </summary>
        protected int LocalPage(int i) 
        {
            int last = 0;
            for (int documentIndex = 0; documentIndex < _pageCountList.Count; documentIndex++)
            {
                int nextLast = _pageCountList[documentIndex];
                if (i < nextLast)
                {
                    return i - last;
                }
                last = nextLast;
            }
            throw new ArgumentOutOfRangeException(nameof(i));
        }

        /// <summary>
        /// Returns the global index of a document's first page. With [10, 15, 23], document 1
        /// starts at 10.
        /// </summary>
        protected int DocumentStartPage(int documentIndex)
        {
            return documentIndex != 0 ? _pageCountList[documentIndex - 1] : 0;
        }
        #endregion

        #region 派生クラス用のフック
        /// <summary>
        /// These hooks do nothing here. ShowPdf calls OnAfterPageChanged after the strokes are
        /// restored and before rendering, and calls OnSamePageShown after re-rendering an unchanged
        /// page.
        /// </summary>
        protected virtual void OnBeforeLoadPdf()
        {
        }

        protected virtual void OnAfterPageChanged(int oldPage, int newPage)
        {
        }

        protected virtual void OnSamePageShown(int page)
        {
        }
        #endregion

        protected void LoadPdf(PdfSetting pdfSetting)
        {
            this.OnBeforeLoadPdf();

            var tabs = new List<TabItem>();
            var clickTabCommand = new ReactiveCommand<TabItem>();
            // The tab style is looked up as a resource. The left-vertical layout uses a vertical
            // variant, and every other layout uses the plain one.
            string tabStyleKey = pdfSetting.PdfTabLayout == PdfTabLayout.LeftVertical ? "TabButtonVertical" : "TabButton";

            // Tab項目を作る。
            _pdfDocumentList = new List<PdfDocument>();
            _pageCountList = new List<int>();
            int tabPageCounter = 0;
            foreach (var pdfItem in pdfSetting.PdfList)
            {
                var document = PdfDocumentUtil.Loading(pdfItem.Pdf);
                _pdfDocumentList.Add(document);
                // Each document adds its page count to the running total, so the list holds
                // cumulative end pages.
                _pageCountList.Add(tabPageCounter + document.PageCount);

                foreach (var pdfTab in pdfItem.Tabs)
                {
                    // A tab's page is offset by the pages of all earlier documents, so ShowPdf can
                    // use it directly as a global index.
                    tabs.Add(new TabItem()
                    {
                        Name = pdfTab.Name,
                        Command = clickTabCommand,
                        Page = tabPageCounter + pdfTab.Page,
                        Style = (Style)FindResource(tabStyleKey)
                    });
                }
                tabPageCounter += document.PageCount;
            }

            // 解像度倍率(初期化)
            _resolutionScale = 2;
            // The index is set to -1 so that ShowPdf(0) counts as a page change, while
            // SaveCurrentStrokes skips saving for a page that never existed.
            _pageIndex = -1;
            ShowPdf(0);

            PageSliderCtrl.IsSnapToTickEnabled = true;
            PageSliderCtrl.TickFrequency = 1;
            PageSliderCtrl.Minimum = 1;
            PageSliderCtrl.Maximum = _pageCountList.Last();

            // Clicking any tab shows its global page. ShowPdf ignores pages out of range.
            clickTabCommand.Subscribe((TabItem sender) =>
            {
                if (sender is TabItem item)
                {
                    ShowPdf(item.Page);
                }
            });

            // Only one tab strip is shown. Any layout other than LeftVertical uses the bottom
            // strip.
            switch (pdfSetting.PdfTabLayout)
            {
                case PdfTabLayout.LeftVertical:
                    TabsLeftBorderCtrl.Visibility = Visibility.Visible;
                    TabsBottomBorderCtrl.Visibility = Visibility.Hidden;
                    TabsLeftCtrl.ItemsSource = tabs;
                    break;
                default:
                    TabsLeftBorderCtrl.Visibility = Visibility.Hidden;
                    TabsBottomBorderCtrl.Visibility = Visibility.Visible;
                    TabsBottomCtrl.ItemsSource = tabs;
                    break;
            }

            // 表示する
            ScrollViewerCtrl.Content = null;
            // The canvas is detached and reattached as the ScrollViewer content. The fit-to-view
            // call is then queued at Background priority so it runs after pending layout work,
            // once the ScrollViewer has its actual size.
            ScrollViewerCtrl.Content = ImageCanvasCtrl;

            // 全体表示
            this.Dispatcher.Invoke(
                new Action(() => ClickShowAll(null, null)),
                DispatcherPriority.Background);
        }

        protected void ShowPdf(int i)
        {
            if (i < 0 || _pdfDocumentList == null || _pageCountList.Last() <= i)
            {
                return;
            }

            // When the page is unchanged, for example after a zoom, the page is only re-rendered.
            // The strokes are left alone, which keeps unsaved ink on the canvas.
            if (_pageIndex == i)
            {
                Render();
                OnSamePageShown(i);
                return;
            }

            int oldPageIndex = _pageIndex;

            // The save must come before the index changes, because the memo label is built from
            // _pageIndex. Saving later would store the old strokes under the new page's label.
            SaveCurrentStrokes(Logic);

            _pageIndex = i;

            RestoreCurrentStrokes();

            this.OnAfterPageChanged(oldPageIndex, i);
            Render();
        }

        protected virtual void Render()
        {
        }

        protected void SaveCurrentStrokes(IExaminationLogic logic)
        {
            if (logic?.InkDataMap == null || _pageIndex < 0)
            {
                return;
            }

            string memoLabel = MemoLabelGenerator.GenerateForPdfPage(_pageIndex);
            byte[] inkData = StrokeUtil.SaveToBytes(this.InkCanvasCtrl.Strokes, true);
            // Ink is stored only when serialization yields bytes. An empty result removes the
            // page's entry, so a page whose ink was cleared keeps no stored strokes.
            if (inkData != null && inkData.Length > 0)
            {
                logic.InkDataMap[memoLabel] = inkData;
            }
            else if (logic.InkDataMap.ContainsKey(memoLabel))
            {
                logic.InkDataMap.Remove(memoLabel);
            }
        }

        protected void RestoreCurrentStrokes()
        {
            // The canvas is cleared even when there is no Logic or page, so strokes never carry
            // over to another page.
            this.InkCanvasCtrl.Strokes.Clear();

            if (Logic?.InkDataMap == null || _pageIndex < 0)
            {
                return;
            }

            string memoLabel = MemoLabelGenerator.GenerateForPdfPage(_pageIndex);
            if (!Logic.InkDataMap.TryGetValue(memoLabel, out byte[] inkData))
            {
                return;
            }

            var strokes = StrokeUtil.LoadFromBytes(inkData);
            if (strokes != null)
            {
                this.InkCanvasCtrl.Strokes.Add(strokes);
            }
        }

        protected void ClickShowAll(object sender, RoutedEventArgs e)
        {
            if (_pdfDocumentList == null || _pageIndex < 0)
            {
                return;
            }

            System.Drawing.SizeF originalSizeA4 = PdfDocument(_pageIndex).PageSizes[LocalPage(_pageIndex)];

            // The fit picks the limiting side. For a viewport of 800x600, h/w is 0.75, which is
            // less than the ratio of an 842-high, 595-wide page. The height then limits, so the
            // zoom is 600 / 842 * 100, truncated to 71.
            UserScale = (int)(ScrollViewerCtrl.ActualHeight / ScrollViewerCtrl.ActualWidth < originalSizeA4.Height / originalSizeA4.Width ?
                ScrollViewerCtrl.ActualHeight / originalSizeA4.Height * 100 :
                ScrollViewerCtrl.ActualWidth / originalSizeA4.Width * 100);

            ShowPdf(_pageIndex);
        }

        protected void ClickShow100(object sender, RoutedEventArgs e)
        {
            UserScale = 100;
            ShowPdf(_pageIndex);
        }
        protected void ZoomUp(object sender, RoutedEventArgs e)
        {
            UserScale += 10;
            UserScale = Math.Min(UserScale, 400);
            ShowPdf(_pageIndex);
        }

        protected void ZoomDown(object sender, RoutedEventArgs e)
        {
            UserScale -= 10;
            UserScale = Math.Max(UserScale, 50);
            ShowPdf(_pageIndex);
        }

        protected void ClearCanvas(object sender, RoutedEventArgs e)
        {
            this.InkCanvasCtrl.Strokes.Clear();
        }

        protected void ClickPenR(object sender, RoutedEventArgs e)
        {
            // Alpha 100 of 255 makes every pen translucent, so marks do not fully hide the page
            // beneath them.
            ChangePen(Color.FromArgb(100, 255, 0, 0));
        }

        protected void ClickPenM(object sender, RoutedEventArgs e)
        {
            ChangePen(Color.FromArgb(100, 0, 0, 255));
        }

        protected void ClickPenY(object sender, RoutedEventArgs e)
        {
            ChangePen(Color.FromArgb(100, 255, 255, 00));
        }

        /// <summary>
        /// Choosing a pen switches the canvas to ink mode. The derived control's drag scrolling
        /// only acts in None mode, so it stays off until hand mode is chosen again.
        /// </summary>
        protected virtual void ChangePen(Color color)
        {
            System.Windows.Ink.DrawingAttributes inkAttribute = new System.Windows.Ink.DrawingAttributes
            {
                FitToCurve = true,
                Width = 30,
                Height = 30,
                Color = color,
            };
            InkCanvasCtrl.DefaultDrawingAttributes = inkAttribute;
            InkCanvasCtrl.EditingMode = InkCanvasEditingMode.Ink;
        }
    }
}
