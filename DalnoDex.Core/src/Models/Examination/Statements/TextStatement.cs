/*
 * Text content item whose optional style adds font size, border and background colour to the base
 * position and size.
 */
using DalnoDex.Core.Annotations;

namespace DalnoDex.Core.Models.Examination.Statements
{
    public class TextStatement : Statement
    {
        public TextStatement(int order, StatementType type, string value) : base(order, type, value)
        {
        }

        [CanBeNull]
        public TextStatementStyle Style { get; set; }
    }
}
