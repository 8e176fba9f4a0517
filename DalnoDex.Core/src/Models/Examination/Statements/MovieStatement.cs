using DalnoDex.Core.Annotations;

namespace DalnoDex.Core.Models.Examination.Statements
{
    public class MovieStatement : Statement
    {
        [CanBeNull]
        public StatementStyle Style { get; set; }

        public MediaStatementOption Option { get; set; } = new MediaStatementOption();
    }
}
