/*
 * Draggable card statement with a style and a drag group number.
 */
using System;

namespace DalnoDex.Core.Models.Examination.Statements
{
    public class DragCardStatement : Statement, IEquatable<DragCardStatement>
    {
        private Guid DragId { get; } = Guid.NewGuid();

        public DragCardStatement(int order, StatementType type, string value) : base(order, type, value)
        {
        }

        public DragStatementStyle Style { get; set; }
        public int DragGroup { get; set; }

        /// <summary>
        /// Compares identity only. Each instance gets its own Guid when it is constructed, so two
        /// cards with identical values are still unequal, and a null argument gives false.
        /// </summary>
        public bool Equals(DragCardStatement dragCard)
        {
            return DragId == dragCard?.DragId;
        }
    }
}
