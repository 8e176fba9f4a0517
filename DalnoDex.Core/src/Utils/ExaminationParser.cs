using System.Collections.Generic;
using DalnoDex.Core.Utils.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalnoDex.Core.Utils
{
    /// <summary>
    /// Turns exam JSON into models with the converters of CoreJsonConverter
    /// (a statement becomes the Statement subclass its type names).
    /// </summary>
    public static class ExaminationParser
    {
        public static List<T> ParseList<T, TArg>(TArg json)
        {
            var token = json as JToken;
            if (token == null || token.Type == JTokenType.Null)
            {
                return new List<T>();
            }
            return token.ToObject<List<T>>(JsonSerializer.Create(CoreJsonConverter.Settings));
        }
    }
}
