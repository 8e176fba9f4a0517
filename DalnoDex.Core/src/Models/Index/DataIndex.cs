using System.Collections.Generic;

namespace DalnoDex.Core.Models.Index
{
    /// <summary>
    /// data-index の内容: part (skill) name to its index
    /// </summary>
    public class DataIndex : Dictionary<string, DataSkillIndex>
    {
    }
}
