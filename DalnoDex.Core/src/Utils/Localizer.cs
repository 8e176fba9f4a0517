/*
 * Looks up a localized string for a key through the current resource service.
 */
using DalnoDex.Core.Services.Application;

namespace DalnoDex.Core.Utils
{
    public static class Localizer
    {
        public static string Translate(string key)
        {
            return ResourceService.Current.GetString(key);
        }
    }
}
