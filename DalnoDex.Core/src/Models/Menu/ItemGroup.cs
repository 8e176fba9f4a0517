/*
 * Holds a string identifier for a group of menu items.
 */
namespace DalnoDex.Core.Models.Menu
{
    public class ItemGroup
    {
        public string ItemGroupId { get; set; }
    }
}
