/*
 * Fetches the menu asynchronously as a MenuResponse.
 */
using System.Threading.Tasks;
using DalnoDex.Core.Models.Menu;

namespace DalnoDex.Core.Services.Examination
{
    public interface IMenuService
    {
        Task<MenuResponse> GetMenuAsync();
    }
}
