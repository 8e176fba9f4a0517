using System.Collections.Generic;

namespace DalnoDex.Core.Models.Index
{
    /// <summary>
    /// The statements of one group statement in the data index.
    /// </summary>
    public class GroupStatementIndex
    {
        public List<ItemIndex> Items { get; set; } = new List<ItemIndex>();
    }
}
