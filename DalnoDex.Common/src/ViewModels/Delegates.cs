namespace DalnoDex.Common.ViewModels
{
    /// <summary>
    /// Parameterless event signatures shared by the view models.
    /// </summary>
    public delegate void ConsentMethodDelegate();

    public delegate void CloseMethodDelegate();
}
