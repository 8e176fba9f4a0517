using System;
using Newtonsoft.Json;

namespace DalnoDex.Core.Utils.Json
{
    /// <summary>
    /// JSON 0/1 to bool: only 1 is true (the rule of DisplaySetting.IntToBool).
    /// </summary>
    public class IntToBoolConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Written back as 1 or 0, not as true or false.
            writer.WriteValue((bool)value ? 1 : 0);
        }

        /// <summary>
        /// JSON true and false pass through. Any other value is true only if its text parses as the
        /// integer 1, so 2, "yes", 1.0 and null all read as false.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Boolean)
            {
                return (bool)reader.Value;
            }
            return reader.Value != null && int.TryParse(reader.Value.ToString(), out var value) && value == 1;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(bool);
        }
    }
}
