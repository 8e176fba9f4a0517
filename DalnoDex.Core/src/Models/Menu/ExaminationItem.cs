using Newtonsoft.Json.Linq;

namespace DalnoDex.Core.Models.Menu
{
    /// <summary>
    /// One exam of the /user/examination_list reply (the older form of ExaminationListItem)
    /// </summary>
    public class ExaminationItem
    {
        /// <summary>
        /// Immutable: every value is set once by the constructor, which takes them as given without
        /// null checks. SkillList and Response stay raw JSON so callers read whatever fields they
        /// need.
        /// </summary>
        public string Name { get; }
        public string ReservationId { get; }
        public string Skill { get; }
        public JArray SkillList { get; }
        public string ExplainId { get; }
        public ExaminationItemStatus Status { get; }
        public string Path { get; }
        public JToken Response { get; }
        public string FixedItemGroups { get; }
        public string FtItemGroups { get; }

        public ExaminationItem(string name, string reservationId, string skill, JArray skillList, string explainId,
            ExaminationItemStatus status, string path, JToken response, string fixedItemGroups, string ftItemGroups)
        {
            Name = name;
            ReservationId = reservationId;
            Skill = skill;
            SkillList = skillList;
            ExplainId = explainId;
            Status = status;
            Path = path;
            Response = response;
            FixedItemGroups = fixedItemGroups;
            FtItemGroups = ftItemGroups;
        }
    }
}
