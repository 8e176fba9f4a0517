/*
 * TextBox rotated 90 degrees clockwise that hides its own text and draws each character itself in
 * OnRender, using vertical glyph forms from a GlyphRender. Input containing ASCII-range characters
 * is refused. Tab pressed during IME processing moves focus, and Down/Up step the caret one
 * character forward or back. Multi-byte characters advance the drawing position a full FontSize
 * and single-byte ones half of it.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DalnoDex.Common.VerticalTypeset.Utils;
using System.Text.RegularExpressions;
using System.IO;
namespace DalnoDex.Common.VerticalTypeset.Controls
{
    public class VerticalTextBox3 : TextBox
    {
        public VerticalTextBox3()
        {
            Loaded += OnLoaded;
            SetValue(FontFamilyProperty, new FontFamily("ＭＳ ゴシック"));
            // The transparent foreground hides the base TextBox's glyphs so only those drawn in
            // OnRender show; caret and selection still come from the base class.
            SetValue(ForegroundProperty, Brushes.Transparent);
            // With the clockwise rotation, the text line runs down the screen, so x in OnRender
            // moves downward.
            LayoutTransform = new RotateTransform() { Angle = 90 };

            Text = "";
            Cursor = VBeam;

        }


        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // ImeProcessedKey is set only when the IME handled the key, so this branch catches Tab
            // pressed while the IME is active; an ordinary Tab goes to the base TextBox.
            if (e.ImeProcessedKey == Key.Tab)
            {
                e.Handled = true;
                var direction = Keyboard.Modifiers == ModifierKeys.Shift
                    ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next;

                MoveFocus(new TraversalRequest(direction));

            }
            else if (e.Key == Key.Down)
            {
                CaretIndex += 1;                
                // Marking the key handled keeps the base TextBox's own Down/Up handling from also
                // moving the caret; the Up branch stops at index 0.
                e.Handled = true;
            }
            else if (e.Key == Key.Up && CaretIndex - 1 >= 0)
            {                
                CaretIndex -= 1;
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Any character from U+0020 to U+007F anywhere in the composition rejects the whole
            // input, including composed text that mixes in one such character.
            var r = new Regex("[\x20-\x7f]");
            if (r.IsMatch(e.Text))
            {
                e.Handled = true;
            }
            base.OnPreviewTextInput(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {

            base.OnTextChanged(e);


            // Forces OnRender to run again so the drawn glyphs match the new text.
            this.InvalidateVisual();

        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
        }


        private Cursor VBeam
        {
            
            get
            {

                // A new Cursor is built from the resource bytes on each read.
                return new Cursor(new MemoryStream(Properties.Resources.vbeam));
            }

        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // With empty text only the base rendering happens.
            if (this.Text.Length == 0)
            {
                return;
            }
            var renderer = new GlyphRender(FontFamily.Source);
            ushort[] glyphIndexes = new ushort[1];
            double[] advanceWidthes = new double[1];
            double x = 0;
            for (int i = 0; i < Text.Length; i++)
            {
                char c = Text[i];

                // A character the font has no glyph for falls back to glyph 0.
                ushort glyphIndex;
                renderer.GlyphTypeface.CharacterToGlyphMap.TryGetValue(c, out glyphIndex);
                // The glyph index is swapped for its vertical form before drawing.
                glyphIndex = renderer.VerticalGlyphConverter.Convert(glyphIndex);
                glyphIndexes = new ushort[1];
                glyphIndexes[0] = glyphIndex;
                // The advance comes from the glyph's vertical metrics, scaled by FontSize.
                advanceWidthes[0] = renderer.GlyphTypeface.AdvanceHeights[glyphIndex] * FontSize;
                // A character is single-byte in UTF-8 only for U+0000–U+007F. For example, "A"
                // takes 1 byte and is treated as half-width, and "あ" takes 3 bytes and is
                // full-width.
                bool isHankaku = (Encoding.UTF8.GetByteCount(Text.Substring(i, 1)) == 1);
        
                // Half-width glyphs sit on a baseline at FontSize and full-width ones at FontSize
                // / 2. Both are then centred across the box's height and shifted by Padding.Left
                // plus 3.
                Point origin = isHankaku ? new Point(x, FontSize) : new Point(x, FontSize / 2);
                origin.Y += (this.ActualHeight - FontSize) / 2;
                origin.X = origin.X + Padding.Left;
                origin.X += 3;
                // The third argument turns full-width glyphs sideways, countering the layout
                // rotation so they appear upright; half-width glyphs stay turned with the line.
                GlyphRun run = new GlyphRun(renderer.GlyphTypeface, 0, !isHankaku, FontSize,
                    glyphIndexes, origin, advanceWidthes, null, null, null, null, null, null);
                drawingContext.DrawGlyphRun(Brushes.Black, run);
                // For example, with FontSize 20 and text "あA", "あ" starts at x=0 and "A" at x=20,
                // and x ends at 30.
                if (Encoding.UTF8.GetByteCount(Text.Substring(i, 1)) != 1)
                {
                    x += FontSize;
                }
                else
                {
                    x += FontSize / 2;
                }
            }
        }


    }
}
