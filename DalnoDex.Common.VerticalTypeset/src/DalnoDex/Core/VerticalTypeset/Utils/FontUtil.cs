/*
 * Builds a lookup from Japanese font family names to font file URIs by scanning the system fonts
 * folder. Each .ttf or .otf file gives one URI, and each face in a .ttc collection gets its own
 * URI with the face index as fragment. Each URI is opened as a GlyphTypeface and only its ja-JP
 * family names are recorded, so fonts without one never appear. Files that throw
 * NullReferenceException or FileFormatException while loading are skipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;

namespace DalnoDex.Core.VerticalTypeset.Utils
{
    [ExcludeFromCodeCoverage]
    public class FontUtil
    {
        public static IDictionary<string, Uri> Fonts()
        {
            IDictionary<string, Uri> entries = new SortedDictionary<string, Uri>();
            CultureInfo jaJp = CultureInfo.CreateSpecificCulture("ja-JP");
            string fontsDir = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);

            IEnumerable<Uri> fontUris = new[] { "*.ttf", "*.otf" }.SelectMany(x => Directory.GetFiles(fontsDir, x))
                .Select(x => new Uri(x));

            IEnumerable<Uri> collectionUris = Directory.GetFiles(fontsDir, "*.ttc")
                .SelectMany(x =>
                {
                    using (var fs = new FileStream(x, FileMode.Open, FileAccess.Read))
                    {
                        // GetCollectionCount runs while the stream is still open, and the lazy
                        // Select only builds URIs; for example, a three-face collection yields
                        // fragments #0, #1 and #2.
                        return Enumerable.Range(0, WaterTrans.TypeLoader.TypefaceInfo.GetCollectionCount(fs))
                            .Select(i => new UriBuilder("file", "", -1, x, $"#{i}").Uri);
                    }
                });

            foreach (Uri uri in fontUris.Concat(collectionUris))
            {
                try
                {
                    var typeface = new GlyphTypeface(uri);

                    foreach (KeyValuePair<CultureInfo, string> i in typeface.FamilyNames)
                    {
                        if (Equals(i.Key, jaJp))
                        {
                            // Indexer assignment lets a later font with the same ja-JP name
                            // replace an earlier one instead of throwing.
                            entries[i.Value] = uri;
                        }
                    }
                }
                catch (NullReferenceException)
                {
                }
                catch (FileFormatException)
                {
                }
            }


            return entries;
        }
    }
}
