/*
 * Declares a menu entry's name, enabled state and button text.
 */
namespace DalnoDex.Core.Models.Menu
{
    public interface IMenuItem
    {
        string Name { get; }
        bool IsEnabled { get; }
        string ButtonContent { get; }
    }
}
