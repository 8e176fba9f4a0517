// Stand-in for the PdfiumViewer renderer (not served here): page count and page sizes are read from the
// PDF's page objects; pages render as blank white bitmaps of the requested size.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace PdfiumViewer
{
    public class PdfDocument : IDisposable
    {
        // A4 in points, for pages whose size the file does not state in plain text.
        private static readonly SizeF DefaultPageSize = new SizeF(595, 842);

        private static readonly Regex PageObject = new Regex(@"/Type\s*/Page(?![A-Za-z])");
        private static readonly Regex MediaBox = new Regex(
            @"/MediaBox\s*\[\s*(-?[\d.]+)\s+(-?[\d.]+)\s+(-?[\d.]+)\s+(-?[\d.]+)\s*\]");

        private PdfDocument(IList<SizeF> pageSizes)
        {
            PageSizes = pageSizes;
        }

        public int PageCount => PageSizes.Count;

        /// <summary>
        /// Page sizes in points (1/72 inch), one per page.
        /// </summary>
        public IList<SizeF> PageSizes { get; }

        public static PdfDocument Load(Stream stream)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            // Latin-1 keeps one char per byte, so the PDF's ASCII syntax can be searched as text.
            string text = Encoding.Latin1.GetString(buffer.ToArray());
            if (!text.StartsWith("%PDF-", StringComparison.Ordinal))
                throw new InvalidDataException("The data is not a PDF document.");

            Match firstBox = MediaBox.Match(text);
            SizeF inherited = firstBox.Success ? ToSize(firstBox) : DefaultPageSize;

            var sizes = new List<SizeF>();
            foreach (Match page in PageObject.Matches(text))
            {
                // The page's own MediaBox lies between its "obj" and "endobj"; otherwise it inherits one.
                int start = text.LastIndexOf(" obj", page.Index, StringComparison.Ordinal);
                int end = text.IndexOf("endobj", page.Index, StringComparison.Ordinal);
                if (start < 0) start = 0;
                if (end < 0) end = text.Length;
                Match box = MediaBox.Match(text, start, end - start);
                sizes.Add(box.Success ? ToSize(box) : inherited);
            }
            // Page objects packed in compressed object streams cannot be counted: take one page.
            if (sizes.Count == 0) sizes.Add(inherited);

            return new PdfDocument(sizes.AsReadOnly());
        }

        private static SizeF ToSize(Match box)
        {
            float Value(int group) => float.Parse(box.Groups[group].Value, CultureInfo.InvariantCulture);
            return new SizeF(Math.Abs(Value(3) - Value(1)), Math.Abs(Value(4) - Value(2)));
        }

        /// <summary>
        /// Renders the page as a blank white bitmap of the given pixel size and resolution.
        /// </summary>
        public Image Render(int page, int width, int height, float dpiX, float dpiY, bool forPrinting)
        {
            if (page < 0 || page >= PageCount) throw new ArgumentOutOfRangeException(nameof(page));

            var bitmap = new Bitmap(width, height);
            bitmap.SetResolution(dpiX, dpiY);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
            }
            return bitmap;
        }

        public void Dispose()
        {
        }
    }
}
