/*
 * Adds a Resources property that reads ResourceService.Current.Resources on each access.
 */
using DalnoDex.Core.Services.Application;
using Livet;

namespace DalnoDex.Common.ViewModels
{
    public class ViewModelBase : ViewModel
    {
        public object Resources
        {
            get { return ResourceService.Current.Resources; }
        }
    }
}
