using System;
using System.Collections.Generic;
using DalnoDex.Core.Models.Index;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalnoDex.Core.Utils.Json
{
    /// <summary>
    /// Reads a group statement of the data index either as {items:[...]} or as the bare item array.
    /// </summary>
    public class GroupStatementIndexConverter : JsonConverter
    {
        /// <summary>
        /// Read-only converter: writing a GroupStatementIndex uses the default serializer, so
        /// WriteJson is not reached through it.
        /// </summary>
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            if (token.Type == JTokenType.Null)
            {
                // A JSON null stays null rather than becoming an empty group.
                return null;
            }
            // A bare array is the item list itself. An object without "items", or with items:
            // null, gives an empty list, so Items is never null.
            var items = token.Type == JTokenType.Array ? token : token["items"];
            return new GroupStatementIndex
            {
                Items = items == null || items.Type == JTokenType.Null
                    ? new List<ItemIndex>()
                    : items.ToObject<List<ItemIndex>>(serializer)
            };
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(GroupStatementIndex);
        }
    }
}
