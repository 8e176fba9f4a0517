/*
 * Groups the startup questions, the main questions and the setting into one object; both lists are
 * kept as the references passed to the constructor.
 */
using System.Collections.Generic;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Setting;

namespace DalnoDex.Models;

public class ExaminationData
{
    public List<Question> Startups { get; private set; }
    public List<Question> Questions { get; private set; }
    public Setting Setting;

    public ExaminationData(List<Question> questions, List<Question> startups, Setting setting)
    {
        Questions = questions;
        Startups = startups;
        Setting = setting;
    }
}
