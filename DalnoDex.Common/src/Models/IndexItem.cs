/*
 * Entry of an index list: a name and question index fixed at construction, an optional count text
 * and background, and the statement items under it.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace DalnoDex.Common.Models
{
    public class IndexItem
    {
        public IndexItem(string name, int questionIndex)
        {
            Name = name;
            QuestionIndex = questionIndex;
            // Starts as an empty list, so callers can add items without a null check.
            StatementItems = new List<StatementItem>();
        }
        public string? Count { get; set; }
        public string Name { get; private set; }
        public int QuestionIndex { get; private set; }
        public List<StatementItem> StatementItems { get; set; }
        public Brush? Background { get; set; }
    }
}
