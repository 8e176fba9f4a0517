/*
 * Turns an object's public readable properties into name-to-string pairs, for example an anonymous
 * object, so they can be sent as form fields.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalnoDex.Core.Clients
{
    public static class HttpClientHelper
    {
        /// <summary>
        /// Indexer properties are skipped. Every remaining property must hold a string or null, or
        /// the cast throws InvalidCastException. Property names become the keys as they are
        /// written, so new { user_id = "1" } yields "user_id".
        /// </summary>
        public static Dictionary<string, string> FromObject(object parameters)
        {
            return parameters.GetType()
                .GetProperties()
                .Where(x => x.CanRead && x.GetIndexParameters().Length == 0)
                .ToDictionary(x => x.Name, x => (string)x.GetValue(parameters, null));
        }

        /// <summary>
        /// A value that is already a sequence of string pairs, such as a dictionary, is returned as
        /// it is instead of being reflected over.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> EnumerableFromObject(object parameters)
        {
            if (parameters is IEnumerable<KeyValuePair<string, string>> enumerable)
            {
                return enumerable;
            }

            return parameters.GetType()
                .GetProperties()
                .Where(x => x.CanRead && x.GetIndexParameters().Length == 0)
                .ToDictionary(x => x.Name, x => (string)x.GetValue(parameters, null))
                .AsEnumerable();
        }
    }
}
