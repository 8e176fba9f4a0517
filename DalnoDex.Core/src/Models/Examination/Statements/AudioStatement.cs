/*
 * Audio content item with an optional position style and playback options, which default to a new
 * MediaStatementOption.
 */
using DalnoDex.Core.Annotations;

namespace DalnoDex.Core.Models.Examination.Statements
{
    public class AudioStatement : Statement
    {
        [CanBeNull]
        public StatementStyle Style { get; set; }
        
        public MediaStatementOption Option { get; set; } = new MediaStatementOption();
    }
}
