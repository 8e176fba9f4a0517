/*
 * Drives an STU-540 tablet through one static SDK instance. It opens the device with a hidden
 * form, writes menu and question images to its display, and receives pen samples through
 * OnGetPenData. Each sample is scaled from tablet to screen coordinates. The first pen-down after
 * a pen-up that lands in a menu area raises TapNext, TapBack or TapConfirm, or switches to pen,
 * eraser or clear; other presses become strokes whose newest segment is rendered onto Bitmap.
 * DominantHandType mirrors the layout. OpenDevice must succeed before pen data is handled, because
 * it supplies the scaling extents.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DalnoDex.Common.VerticalTypeset.Properties;
using DalnoDex.Core.Utils;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Drawing.Color;
using Pen = System.Windows.Media.Pen;
using Point = System.Drawing.Point;

namespace DalnoDex.Common.VerticalTypeset.Utils
{
    public class TabletManager
    {
        /// <summary>
        /// Its window handle is created in OpenDevice and the form is handed to the SDK; the form
        /// is never shown.
        /// </summary>
        private readonly System.Windows.Forms.Form _dummyForm = new System.Windows.Forms.Form();

        /// <summary>
        /// Tablet extent and device screen size are filled by GetCapability in OpenDevice; both
        /// stay zero until then.
        /// </summary>
        private Point _tabletPoint;
        private Point _screenPoint;
        private int _maxPress;

        /// <summary>
        /// Starts as Pressed, the enum default, so menu hit-testing and new strokes only begin once
        /// a pen-up sample has been seen.
        /// </summary>
        private PressState _previousPressState;

        private bool _enabled = false;

        /// <summary>
        /// One Sequence per stroke; the last entry receives new samples from both pen and mouse
        /// input.
        /// </summary>
        private List<Sequence> _sequences = new List<Sequence>();

        /// <summary>
        /// Reused for every segment: RenderOpen replaces its content, so each Bitmap.Render adds
        /// only the newest segment over the pixels already drawn.
        /// </summary>
        private DrawingVisual _drawingVisual = new DrawingVisual();
        private double _thickness = 3;

        /// <summary>
        /// SDKのインスタンス
        /// </summary>
        public static STU_540_SDK.STU_540_SDK Sdk = new STU_540_SDK.STU_540_SDK();
        /// <summary>
        /// Holds the handlers attached by earlier instances so the constructor can detach them;
        /// because the SDK is shared, only the newest TabletManager gets pen data.
        /// </summary>
        private static List<STU_540_SDK.STU_540_SDK.FuncGetPenData> EventList = new List<STU_540_SDK.STU_540_SDK.FuncGetPenData>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="bitmap">手書きキャンバスの Bitmap</param>
        public TabletManager(RenderTargetBitmap bitmap)
        {
            Bitmap = bitmap;

            // イベントを登録
            foreach (STU_540_SDK.STU_540_SDK.FuncGetPenData e in EventList)
            {
                Sdk.OnGetPenData -= e;
            }
            EventList.Clear();
            // タブレットイベント
            Sdk.OnGetPenData += SdkOnOnGetPenData;
            EventList.Add(SdkOnOnGetPenData);

            Mode = DrawMode.Pen;
        }

        public void Initialize()
        {
            // Sends the plain handedness background, without a question image, to the device
            // display.
            Sdk.WriteImage(ReloadImage(), false);

            // Paints the whole bitmap white so earlier strokes disappear from the canvas.
            DrawingContext dc = _drawingVisual.RenderOpen();
            dc.DrawRectangle(
                Brushes.White,
                null,
                new Rect(0, 0, Bitmap.Width, Bitmap.Height));
            dc.Close();

            Bitmap.Render(_drawingVisual);

            Mode = DrawMode.Pen;
        }

        /// <summary>
        /// 左右手指定に合わせたキーボードの画像をデバイスのディスプレイに描画する
        /// </summary>
        public void SetKeyboardImage()
        {
            Bitmap image = Resources.キーボード問題;
            if (IsRighty())
            {
                // The right-handed layout keeps the image as it is; the left-handed layout turns
                // it 180 degrees.
                image.RotateFlip(RotateFlipType.RotateNoneFlipNone);
            }
            else
            {
                image.RotateFlip(RotateFlipType.Rotate180FlipNone);
            }
            Sdk.WriteImage(image, false);
        }

        public void SetBitmap(Bitmap bitmap)
        {
            Sdk.WriteImage(ReloadImage(bitmap), false);
        }

        /// <summary>
        /// Without a bitmap, the plain handedness background is returned. With one, the bitmap is
        /// rotated in place, so the caller's object changes, and it is drawn onto an 800×480 canvas
        /// over the background.
        /// </summary>
        private Image ReloadImage(Bitmap bitmap = null)
        {
            Image backgroundImage = IsRighty() ? Resources.righty : Resources.lefty;
            if (bitmap == null) return backgroundImage;

            Bitmap image = bitmap;
            var rotateFlipType = IsRighty() ? RotateFlipType.Rotate90FlipNone : RotateFlipType.Rotate270FlipNone;
            image.RotateFlip(rotateFlipType);

            Bitmap canvasImage = new Bitmap(800, 480);
            Graphics graph = Graphics.FromImage(canvasImage);
            graph.DrawImage(backgroundImage, 0, 0, backgroundImage.Width, backgroundImage.Height);
            // Scaled into 730×360 at y 120, and at x 0 for right-handed or x 70 for left-handed.
            // This is the same rectangle OpenDevice sets as HandwritingArea, and it leaves a
            // 70-pixel side strip and a 120-pixel top band for the menu.
            graph.DrawImage(image, IsRighty() ? 0 : 70, 120, 730, 360);
            graph.Dispose();

            return canvasImage;
        }

        private void SdkOnOnGetPenData(bool tip, int x, int y, int press)
        {
            // A disabled manager drops every sample, pen-up ones included, so the press state is
            // not updated meanwhile.
            if (_enabled == false) return;

            // タブレットの座標を画面の座標に変換して取得
            float screenPointX = (float)x * _screenPoint.X / _tabletPoint.X;
            float screenPointY = (float)y * _screenPoint.Y / _tabletPoint.Y;

            // ペン下げ
            if (tip == true)
            {
                // Menu hit-testing runs only on the first pen-down sample after a pen-up;
                // otherwise the when guards let it fall through.
                switch (DominantHandType)
                {
                    // メニューボタンの処理
                    case DominantHandType.Righty when _previousPressState == PressState.UnPressed:
                        // In the right-handed side strip (x 730–800), the upper half (y up to 240)
                        // raises TapNext and the lower half raises TapBack; for example, a tap at
                        // (760, 100) raises TapNext.
                        if (730 < screenPointX && screenPointX <= 800)
                        {
                            if (0 < screenPointY && screenPointY <= 240 &&
                                TapNext != null)
                            {
                                TapNext(this, EventArgs.Empty);
                            }
                            else if (240 < screenPointY && screenPointY <= 480 &&
                                TapBack != null)
                            {
                                TapBack(this, EventArgs.Empty);
                            }
                            // Set even when no handler is attached, so the rest of this press is
                            // swallowed until pen-up.
                            _previousPressState = PressState.MenuPressed;
                        }
                        else if (0 < screenPointY && screenPointY <= 120)
                        {
                            // Top-band buttons are 120 pixels wide, counting leftward from x 729:
                            // pen, eraser, clear, then confirm.
                            if (609 < screenPointX && screenPointX <= 729)
                            {
                                Mode = DrawMode.Pen;
                                Sdk.ForeColor = Color.Black;
                                Sdk.ForeWidth = 1;
                            }
                            else if (489 < screenPointX && screenPointX <= 609)
                            {
                                Mode = DrawMode.Eraser;
                                Sdk.ForeColor = Color.White;
                                Sdk.ForeWidth = 3;
                            }
                            else if (369 < screenPointX && screenPointX <= 489)
                            {
                                Mode = DrawMode.Pen;
                                Sdk.ForeColor = Color.Black;
                                Sdk.ForeWidth = 1;
                                // Clear also resets the device display and wipes the bitmap
                                // through Initialize.
                                Initialize();
                            }
                            else if (249 < screenPointX && screenPointX <= 369 &&
                                TapConfirm != null)
                            {
                                Mode = DrawMode.Pen;
                                Sdk.ForeColor = Color.Black;
                                Sdk.ForeWidth = 1;
                                TapConfirm(this, EventArgs.Empty);
                            }
                            // A tap anywhere in the top band, even outside a button, counts as a
                            // menu press.
                            _previousPressState = PressState.MenuPressed;
                        }
                        break;

                    case DominantHandType.Lefty when _previousPressState == PressState.UnPressed:
                        // The left-handed layout mirrors the right-handed one: the side strip is x
                        // 0–70 with back above and next below, and the buttons run rightward from
                        // x 70 in the same order.
                        if (0 <= screenPointX && screenPointX <= 70)
                        {
                            if (0 < screenPointY && screenPointY <= 240 &&
                                TapBack != null)
                            {
                                TapBack(this, EventArgs.Empty);
                            }
                            else if (240 < screenPointY && screenPointY <= 480 &&
                                TapNext != null)
                            {
                                TapNext(this, EventArgs.Empty);
                            }
                            _previousPressState = PressState.MenuPressed;
                        }
                        else if (0 < screenPointY && screenPointY <= 120)
                        {
                            if (70 < screenPointX && screenPointX <= 190)
                            {
                                Mode = DrawMode.Pen;
                                Sdk.ForeColor = Color.Black;
                                Sdk.ForeWidth = 1;
                            }
                            else if (190 < screenPointX && screenPointX <= 310)
                            {
                                Mode = DrawMode.Eraser;
                                Sdk.ForeColor = Color.White;
                                Sdk.ForeWidth = 3;
                            }
                            else if (310 < screenPointX && screenPointX <= 430)
                            {
                                Mode = DrawMode.Pen;
                                Sdk.ForeColor = Color.Black;
                                Sdk.ForeWidth = 1;
                                Initialize();
                            }
                            else if (430 < screenPointX && screenPointX <= 550 &&
                                TapConfirm != null)
                            {
                                Mode = DrawMode.Pen;
                                Sdk.ForeColor = Color.Black;
                                Sdk.ForeWidth = 1;
                                TapConfirm(this, EventArgs.Empty);
                            }
                            _previousPressState = PressState.MenuPressed;
                        }
                        break;
                }

                // Later pen-down samples of a menu press land here, since the switch only acts on
                // UnPressed.
                if (_previousPressState == PressState.MenuPressed)
                {
                    return;
                }
                else if (_previousPressState == PressState.UnPressed)
                {
                    _sequences.Add(new Sequence());
                }

                // Guards the case where the initial Pressed state is seen before any stroke
                // exists.
                if (_sequences.Count > 0)
                {
                    _sequences.Last().List.Add(new PenData(screenPointX, screenPointY, press, DominantHandType));
                    Draw();
                }
                _previousPressState = PressState.Pressed;
            }
            else
            {
                // A pen-up sample closes the stroke with one last point only if it still reports
                // pressure; it also clears MenuPressed, which ends menu suppression.
                if (_previousPressState == PressState.Pressed && _sequences.Count > 0 && press > 0)
                {
                    _sequences.Last().List.Add(new PenData(screenPointX, screenPointY, press, DominantHandType));
                    Draw();
                }
                _previousPressState = PressState.UnPressed;
            }
        }

        public void MouseDown()
        {
            // MouseMove relies on this, because Last() throws InvalidOperationException when no
            // sequence exists.
            _sequences.Add(new Sequence());
        }

        public void MouseMove(double x, double y)
        {
            // Mouse points carry a fixed pressure of 100 and the right-handed type, and MouseDraw
            // uses them untranslated.
            _sequences.Last().List.Add(new PenData((float)x, (float)y, 100, DominantHandType.Righty));
            MouseDraw();
        }

        public void MouseRelease()
        {
        }

        /// <summary>
        /// Draws only the segment between the last two points of the current stroke, so a
        /// single-point stroke draws nothing.
        /// </summary>
        private void MouseDraw()
        {
            if (Bitmap == null) return;

            Sequence seq = _sequences.Last();
            if (seq.List.Count < 2) return;

            DrawingContext dc = _drawingVisual.RenderOpen();
            Pen pen = new Pen(new SolidColorBrush(Colors.Black), _thickness);
            if (Mode == DrawMode.Eraser)
                pen = new Pen(new SolidColorBrush(Colors.White), 9);
            PenData p1 = seq.List.ElementAt(seq.List.Count - 1);
            PenData p2 = seq.List.ElementAt(seq.List.Count - 2);
            dc.DrawLine(pen, p1.Point, p2.Point);
            dc.Close();

            Bitmap.Render(_drawingVisual);
        }

        private void Draw()
        {
            if (Bitmap == null) return;

            Sequence seq = _sequences.Last();
            if (seq.List.Count < 2) return;

            DrawingContext dc = _drawingVisual.RenderOpen();
            Pen pen = new Pen(new SolidColorBrush(Colors.Black), _thickness);
            if (Mode == DrawMode.Eraser)
                pen = new Pen(new SolidColorBrush(Colors.White), 8);
            // Round caps and joins make consecutive short segments meet without gaps or notches.
            pen.DashCap = PenLineCap.Round;
            pen.StartLineCap = PenLineCap.Round;
            pen.EndLineCap = PenLineCap.Round;
            pen.LineJoin = PenLineJoin.Round;
            PenData p1 = seq.List.ElementAt(seq.List.Count - 1);
            PenData p2 = seq.List.ElementAt(seq.List.Count - 2);
            // Pen samples are in device-screen space and are turned into canvas space by
            // TranslatedPoint.
            dc.DrawLine(pen, p1.TranslatedPoint, p2.TranslatedPoint);
            dc.Close();

            Bitmap.Render(_drawingVisual);
        }

        public bool IsConnectDevice()
        {
            return Sdk.IsConnectDevice();
        }

        /// <summary>
        /// このメソッドは廃止予定
        /// </summary>
        private void OpenCallback()
        {
            OpenDevice();
            Logger.Success("OpenCallback");
        }

        /// <summary>
        /// このメソッドは廃止予定
        /// </summary>
        private void CloseCallback()
        {
            Sdk.CloseDevice();
            Logger.Success("CloseCallback");
        }

        public void OpenDevice()
        {
            // Reading Handle creates the window handle, so the form has one before it is passed to
            // OpenDevice.
            _dummyForm.Handle.ToInt32();

            // デバイスのオープンを試みて成功したらパラメータを設定する
            if (Sdk.OpenDevice(_dummyForm))
            {
                // ペンの太さ
                Sdk.ForeWidth = 1;

                // ペンの色
                Sdk.ForeColor = Color.Black;

                // バックライトの明るさ
                Sdk.BacklightBright = 3;

                // 背景色
                Sdk.BackColor = Color.White;

                // ペン入力エリア
                Sdk.HandwritingArea = IsRighty() ? new Rectangle(0, 120, 730, 360) : new Rectangle(70, 120, 730, 360);

                // Provides the extents that SdkOnOnGetPenData divides by when scaling samples.
                Sdk.GetCapability(ref _tabletPoint, ref _screenPoint, ref _maxPress);
            }
        }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                // Stored before the device check, so pen data is gated even when no device is
                // open.
                _enabled = value;

                if (Sdk == null || Sdk.IsConnectDevice() == false || Sdk.IsOpenDevice() == false)
                {
                    return;
                }

                if (value)
                {
                    Sdk.HandwritingArea = IsRighty() ? new Rectangle(0, 120, 730, 360) : new Rectangle(70, 120, 730, 360);
                }
                else
                {
                    // Disabling shrinks the handwriting area to a 1×1 rectangle instead of closing
                    // the device.
                    Sdk.HandwritingArea = new Rectangle(0, 0, 1, 1);
                }
            }
        }

        public DrawMode Mode { get; set; }

        public void CloseDevice()
        {
            Sdk.CloseDevice();
        }

        public bool IsOpenDevice()
        {
            return Sdk.IsOpenDevice();
        }

        public bool IsRighty()
        {
            return DominantHandType == DominantHandType.Righty;
        }

        /// <summary>
        /// Draw and MouseDraw do nothing while this is null.
        /// </summary>
        public RenderTargetBitmap Bitmap { get; set; }

        public static Task ClearScreenAsync()
        {
            // Runs the blocking device calls on the thread pool.
            return Task.Run(() =>
            {
                ClearScreen();
            });
        }

        public static void ClearScreen()
        {
            // 画面をクリアする
            if (Sdk.IsConnectDevice())
            {
                if (Sdk.IsOpenDevice())
                {
                    // すでにオープンされていたらオープンしない
                    Sdk.ClearScreen();
                }
                else
                {
                    System.Windows.Forms.Form dummyForm = new System.Windows.Forms.Form();
                    dummyForm.Handle.ToInt32();

                    // デバイスのオープンを試みて成功したらパラメータを設定する
                    if (Sdk.OpenDevice(dummyForm))
                    {
                        Sdk.ClearScreen();
                        Sdk.CloseDevice();
                    }
                }
            }
        }

        public event EventHandler TapNext;
        public event EventHandler TapBack;
        public event EventHandler TapConfirm;
        public DominantHandType DominantHandType { get; set; }

        private enum MenuState
        {
            Pressed,
            UnPressed
        }

        /// <summary>
        /// Pressed means drawing a stroke, UnPressed means the pen is up, and MenuPressed means the
        /// current press began on a menu area and is ignored.
        /// </summary>
        private enum PressState
        {
            Pressed,
            UnPressed,
            MenuPressed
        }

        public enum DrawMode
        {
            Pen,
            Eraser
        }

        private class Sequence
        {
            public List<PenData> List = new List<PenData>();
        }

        /// <summary>
        /// Keeps the handedness that was current when the sample was taken, so TranslatedPoint uses
        /// that layout.
        /// </summary>
        private class PenData
        {
            public PenData(float x, float y, int press, DominantHandType dominantHandType)
            {
                X = x;
                Y = y;
                Press = press;
                DominantHandType = dominantHandType;
            }

            public float X { get; }

            public float Y { get; }

            public int Press { get; private set; }

            private DominantHandType DominantHandType { get; }

            public System.Windows.Point Point => new System.Windows.Point(X, Y);

            /// <summary>
            /// Rotates the 730×360 handwriting area into a 360×730 canvas. Right-handed (x, y)
            /// becomes (y − 120, 730 − x), so (700, 200) maps to (80, 30); left-handed becomes (480
            /// − y, x − 70), so (100, 200) maps to (280, 30).
            /// </summary>
            public System.Windows.Point TranslatedPoint => DominantHandType == DominantHandType.Righty
                ? new System.Windows.Point(Y - 120, 730 - X)
                : new System.Windows.Point(480 - Y, X - 70);
        }
    }
}
