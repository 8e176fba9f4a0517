/*
 * Pairs a skill string with a list of group statement IDs; pure data.
 */
using System.Collections.Generic;
namespace DalnoDex.Core.Models {
    public class SkillItem {
        public string Skill;
        public List<string> GroupStatementId;
    }
}
