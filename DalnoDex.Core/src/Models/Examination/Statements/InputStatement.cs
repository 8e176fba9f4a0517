/*
 * Input content item with an optional style for item gap, font size and border; a null style means
 * none was given.
 */
using DalnoDex.Core.Annotations;

namespace DalnoDex.Core.Models.Examination.Statements
{
    public class InputStatement : Statement
    {
        public InputStatement(int order, StatementType type, string value) : base(order, type, value)
        {
        }

        [CanBeNull]
        public InputStatementStyle Style { get; set; }
    }
}
