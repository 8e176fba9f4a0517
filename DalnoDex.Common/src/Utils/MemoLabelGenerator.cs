using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DalnoDex.Core.Models.Examination;

namespace DalnoDex.Common.Utils
{
    /// <summary>
    /// Keys under which memos (Logic.InkDataMap, TextPathDataMap) are stored.
    /// </summary>
    public static class MemoLabelGenerator
    {
        public static string GenerateForPdfPage(int page)
        {
            return $"pdf_{page}";
        }

        /// <summary>
        /// A guide or comment pane's key: its kind, the question order, the tab index and a short
        /// hash of the statements, so a memo stays with the content it was written on.
        /// </summary>
        public static string Generate(IEnumerable<Statement> statements, bool isForComment, int questionOrder, int index)
        {
            var kind = isForComment ? "comment" : "guide";
            var text = string.Join("\n", (statements ?? Enumerable.Empty<Statement>()).Select(s => $"{(int)s.Type}:{s.Value}"));
            var hash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(text)), 0, 4).ToLowerInvariant();
            return $"{kind}_{questionOrder}_{index}_{hash}";
        }
    }
}
