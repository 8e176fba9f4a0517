using PdfiumViewer;
using System;
using System.Collections.Generic;
using System.IO;

namespace DalnoDex.Common.Utils
{
    public class PdfDocumentUtil
    {
        /// <summary>
        /// Cache keyed by the whole base64 string, so the same paper is decoded and loaded only
        /// once. Entries stay alive until Clear is called.
        /// </summary>
        private static Dictionary<string, PdfDocument> _pdfDocuments = new Dictionary<string, PdfDocument>();

        public static void Setting(string pdf)
        {
            Loading(pdf);
        }

        /// <summary>
        /// Returns null for a null or empty string. Invalid base64 makes Convert.FromBase64String
        /// throw, and nothing is cached then.
        /// </summary>
        public static PdfDocument Loading(string pdf) 
        {
            if (!string.IsNullOrEmpty(pdf))
            {
                if (!_pdfDocuments.ContainsKey(pdf))
                {
                    var pdfDocument = PdfDocument.Load(new MemoryStream(Convert.FromBase64String(pdf)));
                    _pdfDocuments[pdf] = pdfDocument;
                }
                return _pdfDocuments[pdf];
            }
            return null;
        }

        public static void Clear()
        {
            // Every cached document is disposed before the map is emptied, so any PdfDocument
            // handed out earlier must not be used after Clear.
            foreach(var d in _pdfDocuments.Values)
            {
                d.Dispose();
            }
            _pdfDocuments.Clear();
        }

    }
}
