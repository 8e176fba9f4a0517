using System.Collections.Generic;

namespace DalnoDex.Core.Models.Menu
{
    /// <summary>
    /// fixed_item_groups of a data setting: key to lists of item group ids
    /// </summary>
    public class FixedItemGroupList
    {
        public Dictionary<string, List<List<string>>> Items { get; set; }
    }

    /// <summary>
    /// ft_item_groups of a data setting: two keys to a list of item group ids
    /// </summary>
    public class FtItemGroupList : Dictionary<string, Dictionary<string, List<string>>>
    {
    }
}
