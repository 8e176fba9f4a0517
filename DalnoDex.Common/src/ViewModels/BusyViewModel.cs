/*
 * A Livet view model with no state and a constructor that does nothing.
 */
using Livet;

namespace DalnoDex.Common.ViewModels
{
    public class BusyViewModel : ViewModel
    {
        public BusyViewModel()
        {
        }
    }
}
