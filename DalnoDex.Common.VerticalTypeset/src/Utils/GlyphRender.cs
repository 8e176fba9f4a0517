/*
 * Loads one font as a WPF GlyphTypeface and derives, from its stream, the vertical glyph
 * converters and adjustment metrics used for vertical typesetting. The name constructor picks an
 * installed font from a map that FontUtil.Fonts builds once per process, and the parameterless one
 * uses a bundled pack resource. Both read the TypefaceInfo at face index 0 and differ only in the
 * font source and the gpos flag passed to the metrics calls.
 */
using System;
using System.Collections.Generic;
using DalnoDex.Core.VerticalTypeset.Utils;
using WaterTrans.TypeLoader;

namespace DalnoDex.Common.VerticalTypeset.Utils
{
    public class GlyphRender
    {
        /// <summary>
        /// Filled once by the static constructor, so fonts installed later are not found until the
        /// process restarts.
        /// </summary>
        private static readonly IDictionary<string, Uri> AvailableFonts;
        public readonly System.Windows.Media.GlyphTypeface GlyphTypeface;
        public readonly TypefaceInfo TypefaceInfo;

        public SingleGlyphConverter VerticalGlyphConverter;
        public SingleGlyphConverter AdvancedVerticalGlyphConverter;
        public SingleAdjustmentMetrics ProportionalAdjustmentMetrics;
        public SingleAdjustmentMetrics HalfAdjustmentMetrics;

        static GlyphRender()
        {
            AvailableFonts = FontUtil.Fonts();
        }
        public GlyphRender(string fontName)
        {
            // Throws KeyNotFoundException when the name is not a ja-JP family name found by the
            // scan.
            Uri fontFile = AvailableFonts[fontName];

            GlyphTypeface = new System.Windows.Media.GlyphTypeface(fontFile);
            TypefaceInfo = new TypefaceInfo(GlyphTypeface.GetFontStream(), 0);
            VerticalGlyphConverter = TypefaceInfo.GetVerticalGlyphConverter();
            AdvancedVerticalGlyphConverter = TypefaceInfo.GetAdvancedVerticalGlyphConverter();
            ProportionalAdjustmentMetrics = TypefaceInfo.GetProportionalAdjustmentMetrics(gpos: true);
            HalfAdjustmentMetrics = TypefaceInfo.GetHalfAdjustmentMetrics(gpos: true);
        }

        /// <summary>
        /// Uses the monospace font bundled in DalnoDex.Common, so nothing depends on installed
        /// fonts.
        /// </summary>
        public GlyphRender()
        {
            GlyphTypeface = new System.Windows.Media.GlyphTypeface(
                new Uri(
                    @"pack://application:,,,/DalnoDex.Common;component/Assets/GenShinGothic-Monospace-Regular.ttf#0")
            );
            TypefaceInfo = new TypefaceInfo(GlyphTypeface.GetFontStream(), 0);
            VerticalGlyphConverter = TypefaceInfo.GetVerticalGlyphConverter();
            AdvancedVerticalGlyphConverter = TypefaceInfo.GetAdvancedVerticalGlyphConverter();
            ProportionalAdjustmentMetrics = TypefaceInfo.GetProportionalAdjustmentMetrics(gpos: false);
            HalfAdjustmentMetrics = TypefaceInfo.GetHalfAdjustmentMetrics(gpos: false);
        }
    }
}
