/*
 * Turns PascalCase property names into lower snake_case for Newtonsoft.Json: "UserId" becomes
 * "user_id" and "HTMLParser" becomes "html_parser".
 */
using System.Text.RegularExpressions;

namespace DalnoDex.Core.Utils
{
    public class SnakeCaseContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
    {
        protected override string ResolvePropertyName(string propertyName)
        {
            return Regex.Replace(propertyName, "([A-Z])([A-Z][a-z])|([a-z0-9])([A-Z])", "$1$3_$2$4")
                .ToLower();
        }
    }
}
