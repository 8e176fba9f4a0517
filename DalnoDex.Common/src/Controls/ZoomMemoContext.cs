/*
 * Holds string-keyed byte maps for ink and text-path data, plus a memo label.
 */
using System;
using System.Collections.Generic;

namespace DalnoDex.Common.Controls
{
    public class ZoomMemoContext
    {
        public Dictionary<string, byte[]> InkDataMap { get; set; }
        public Dictionary<string, byte[]> TextPathDataMap { get; set; }
        public String MemoLabel { get; set; }
    }
}
