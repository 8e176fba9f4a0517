/*
 * Livet view model whose Initialize method does no work.
 */
using Livet;

namespace DalnoDex.Common.ViewModels;

public class AdminWindowViewModel : ViewModel
{
    public void Initialize()
    {
    }
}
