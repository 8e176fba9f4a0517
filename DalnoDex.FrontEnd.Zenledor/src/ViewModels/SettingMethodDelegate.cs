/*
 * Declares a callback type that takes no parameters and returns nothing.
 */
namespace DalnoDex.FrontEnd.Zenledor.ViewModels
{
    public delegate void SettingMethodDelegate();
}
