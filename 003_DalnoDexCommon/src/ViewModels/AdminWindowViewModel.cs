using Livet;
using DalnoDex.Core.Models.Test;
using DalnoDex.Common.Models;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Models.Network.User;
using DalnoDex.Core.Models.Network.Admin;

namespace DalnoDex.Common.ViewModels;

public class AdminWindowViewModel : ViewModel
{
    /// <summary>
    /// Empty body, so calling this changes no state on this view model.
    /// </summary>
    public void Initialize()
    {
    }
}
