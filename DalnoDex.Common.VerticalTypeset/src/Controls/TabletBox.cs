/*
 * Shows a drawing surface backed by a 360×730 RenderTargetBitmap that it shares with a
 * TabletManager. The constructor opens the device and leaves input disabled until Enabled is set.
 * Taps reported by the manager and clicks on the template buttons become the tunneling routed
 * events Confirm, Next and Back. Each of these is queued through Dispatcher.BeginInvoke. After the
 * first Loaded, a window hook watches device-change messages to reopen the device and restore its
 * image, or to raise Error. SetBitmap replaces the image held by both the Image part and the
 * manager.
 */
using DalnoDex.Common.VerticalTypeset.Utils;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DalnoDex.Common.VerticalTypeset.Controls
{
    public class TabletBox : Control
    {
        public static RoutedEvent ErrorEvent;
        public static RoutedEvent NextEvent;
        public static RoutedEvent BackEvent;
        public static RoutedEvent ConfirmEvent;

        public event RoutedEventHandler Error
        {
            add
            {
                AddHandler(ErrorEvent, value);
            }
            remove
            {
                RemoveHandler(ErrorEvent, value);
            }
        }

        public event RoutedEventHandler Next
        {
            add
            {
                AddHandler(NextEvent, value);
            }
            remove
            {
                RemoveHandler(NextEvent, value);
            }
        }

        public event RoutedEventHandler Back
        {
            add
            {
                AddHandler(BackEvent, value);
            }
            remove
            {
                RemoveHandler(BackEvent, value);
            }
        }

        public event RoutedEventHandler Confirm
        {
            add
            {
                AddHandler(ConfirmEvent, value);
            }
            remove
            {
                RemoveHandler(ConfirmEvent, value);
            }
        }

        private const int WmDevicechange = 537; //デバイスが変更された時のメッセージ

        private bool _enabled = false;
        private DominantHandType _dominantHandType;

        public bool IsTabletInitialized;

        static TabletBox()
        {
            // All four events tunnel, so handlers on ancestors run before handlers on this
            // control.
            ErrorEvent = EventManager.RegisterRoutedEvent("Error", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(TabletBox));
            NextEvent = EventManager.RegisterRoutedEvent("Next", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(TabletBox));
            BackEvent = EventManager.RegisterRoutedEvent("Back", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(TabletBox));
            ConfirmEvent = EventManager.RegisterRoutedEvent("Confirm", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(TabletBox));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(TabletBox), new FrameworkPropertyMetadata(typeof(TabletBox)));
        }

        public TabletBox()
        {
            this.Loaded += OnLoaded;
            // At 96 DPI, one pixel of the bitmap equals one device-independent unit.
            _bitmap = new RenderTargetBitmap(360, 730, 96, 96, PixelFormats.Default);

            _manager = new TabletManager(_bitmap);
            // Raising is queued on this control's Dispatcher, so it runs on the control's thread
            // after the manager's callback has returned.
            _manager.TapConfirm += (object sender, EventArgs args) =>
            {
                var e = new RoutedEventArgs(ConfirmEvent, this);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    RaiseEvent(e);
                }));
            };
            _manager.TapNext += (object sender, EventArgs args) =>
            {
                var e = new RoutedEventArgs(NextEvent, this);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    RaiseEvent(e);
                }));
            };
            _manager.TapBack += (object sender, EventArgs args) =>
            {
                var e = new RoutedEventArgs(BackEvent, this);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    RaiseEvent(e);
                }));
            };
            // The device is opened at construction time, and input stays off until Enabled is set
            // to true.
            _manager.OpenDevice();
            _manager.Enabled = false;
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            // The hook is added on the first Loaded only, because the handler detaches itself; the
            // cast throws if the source is not an HwndSource.
            var source = (HwndSource)PresentationSource.FromVisual(this);
            source?.AddHook(WndProc);
            Loaded -= OnLoaded;
        }

        private IntPtr WndProc(IntPtr hwnd, Int32 msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            // 537 is WM_DEVICECHANGE (0x219); every device change is checked against the tablet's
            // connection state.
            if (msg == WmDevicechange)
            {
                // デバイス変更
                if (TabletManager.Sdk.IsConnectDevice())
                {
                    if (!TabletManager.Sdk.IsOpenDevice())
                    {
                        // After reopening, the current image is cloned from the Image part and
                        // pushed back into the manager; this needs the template to have been
                        // applied so that _canvas is set.
                        _manager.OpenDevice();
                        
                        SetBitmap((RenderTargetBitmap)_canvas.Source.Clone());
                    }
                }
                else
                {
                    if (TabletManager.Sdk.IsOpenDevice())
                    {
                        _manager.CloseDevice();
                    }
                    // Error is raised on any device change that finds the tablet disconnected,
                    // whether or not it was open.
                    var e = new RoutedEventArgs(ErrorEvent, this);
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        RaiseEvent(e);
                    }));
                }
            }
            // handled is left false, so the message also reaches other hooks and the window.
            return IntPtr.Zero;
        }

        private bool IsOpenDevice()
        {
            return _manager.IsOpenDevice();
        }

        private void CloseDevice()
        {
            _manager.CloseDevice();
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                // Only a real transition is forwarded, so setting the same value twice does not
                // call the manager again.
                if (!_enabled && value)
                {
                    _manager.Enabled = true;
                }
                else if (_enabled && !value)
                {
                    _manager.Enabled = false;
                }
                _enabled = value;
            }
        }

        public DominantHandType DominantHandType
        {
            get { return _dominantHandType; }
            set
            {
                _dominantHandType = value;
                // The hand setting is stored and forwarded to the manager on every set.
                _manager.DominantHandType = value;
            }
        }

        private Image _canvas;
        private TabletManager _manager;
        private RenderTargetBitmap _bitmap;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _canvas = (Image)Template.FindName("PART_Canvas", this);
            // Each part looked up below must exist in the template; a missing part leaves null and
            // fails when its Click handler is attached.
            _canvas.Source = _bitmap;

            // 確定
            var btnNext = (Button)Template.FindName("PART_Next", this);
            btnNext.Click += (object sender, RoutedEventArgs args) =>
              {
                  // PART_Next raises Confirm; the Next event comes from PART_NextButton and from
                  // the manager's TapNext.
                  var e = new RoutedEventArgs(ConfirmEvent, this);
                  Dispatcher.BeginInvoke(new Action(() =>
                  {
                      RaiseEvent(e);
                  }));
              };

            // 全削除
            var btnDeleteAll = (Button)Template.FindName("PART_DeleteAll", this);
            btnDeleteAll.Click += (object sender, RoutedEventArgs args) =>
            {
                // Delete-all and Clear both reset the manager through Initialize.
                _manager.Initialize();
            };

            // えんぴつ
            var btnPen = (ToggleButton)Template.FindName("PART_Pen", this);
            btnPen.Click += (object sender, RoutedEventArgs args) =>
            {
                _manager.Mode = TabletManager.DrawMode.Pen;
            };

            // 消しゴム
            var btnEraser = (ToggleButton)Template.FindName("PART_Eraser", this);
            btnEraser.Click += (object sender, RoutedEventArgs args) =>
            {
                _manager.Mode = TabletManager.DrawMode.Eraser;
            };

            var btnNextButton = (Button)Template.FindName("PART_NextButton", this);

            btnNextButton.Click += (object sender, RoutedEventArgs args) =>
            {
                var e = new RoutedEventArgs(NextEvent, this);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    RaiseEvent(e);
                }));
            };

            var btnBackButton = (Button)Template.FindName("PART_BackButton", this);

            btnBackButton.Click += (object sender, RoutedEventArgs args) =>
            {
                var e = new RoutedEventArgs(BackEvent, this);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    RaiseEvent(e);
                }));
            };
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
        }

        /// <summary>
        /// ビットマップの取得
        /// </summary>
        /// <returns></returns>
        public RenderTargetBitmap GetBitmap()
        {
            // Callers receive a clone, so changing it does not affect the surface.
            return (RenderTargetBitmap)_bitmap.Clone();
        }

        /// <summary>
        /// ビットマップの設定
        /// </summary>
        /// <param name="renderBitmap"></param>
        public void SetBitmap(RenderTargetBitmap renderBitmap)
        {
            // The given bitmap itself, not a copy, becomes shared by the Image part and the
            // manager.
            _bitmap = renderBitmap;
            _canvas.Source = _bitmap;


            _manager.Bitmap = _bitmap;

            // The image is also encoded as BMP into memory for a System.Drawing.Bitmap; GDI+ needs
            // the stream to stay open for that bitmap's lifetime, so it is not disposed here.
            var ms = new MemoryStream();
            var enc = new BmpBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(renderBitmap));
            enc.Save(ms);
            var bmp = new System.Drawing.Bitmap(ms);

            _manager.SetBitmap(bmp);

        }

        /// <summary>
        /// クリア
        /// </summary>
        public void Clear()
        {
            _manager.Initialize();
        }

        /// <summary>
        /// キーボードイメージのクリア
        /// </summary>
        public void ClearKeyboard()
        {
            // Delegates to the manager's SetKeyboardImage with no arguments.
            _manager.SetKeyboardImage();
        }
    }
}
