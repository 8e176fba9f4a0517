/*
 * Image content item whose optional style adds sticky header areas and a zoom setting to the base
 * position and size.
 */
using DalnoDex.Core.Annotations;

namespace DalnoDex.Core.Models.Examination.Statements
{
    public class ImageStatement : Statement
    {
        public ImageStatement(int order, StatementType type, string value) : base(order, type, value)
        {
        }

        [CanBeNull]
        public ImageStatementStyle Style { get; set; }
    }
}
