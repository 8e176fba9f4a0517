/*
 * Groups questions under a shared statement id; GroupStatementList holds several groups and
 * flattens their questions.
 */
using System.Collections.Generic;
using System.Linq;
using DalnoDex.Core.Services.Examination;

namespace DalnoDex.Core.Models.Examination
{
    public class GroupStatement
    {
        public GroupStatement(string groupStatementId, IEnumerable<Question> questions)
        {
            GroupStatementId = groupStatementId;
            Questions = questions;
        }

        public string GroupStatementId { get; }
        public IEnumerable<Question> Questions { get; }
    }

    public class GroupStatementList : List<GroupStatement>
    {
        /// <summary>
        /// Builds a new list on every access, in group order, so editing it leaves the groups
        /// unchanged.
        /// </summary>
        public List<Question> Questions => this.SelectMany(g => g.Questions).ToList();
    }
}
