namespace DalnoDex.Common.ViewModels
{
    /// <summary>
    /// Marks the menu screens' view models.
    /// </summary>
    public interface IMenuViewModel
    {
    }
}
