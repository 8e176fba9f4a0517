/*
 * Drag card variant with no added members; it keeps the per-instance Guid equality of
 * DragCardStatement.
 */
namespace DalnoDex.Core.Models.Examination.Statements
{
    public class DragInputStatement : DragCardStatement
    {
        public DragInputStatement(int order, StatementType type, string value) : base(order, type, value)
        {
        }
    }
}
