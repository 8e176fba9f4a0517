/*
 * Picks the concrete IUserResponse class when reading JSON, based on the numeric type field;
 * writing is left entirely to the serializer.
 */
using System;
using DalnoDex.Core.Models.UserResponse;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalnoDex.Core.Utils.Json
{
    public class UserResponseConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            var jObject = (JObject)serializer.Deserialize(reader);
            if (jObject == null) return null;

            // ユーザ解答の取得
            var type = (int)jObject["type"];

            // An object with "type": 5 becomes InputUserResponse, and any unlisted number falls
            // through to ChoicesUserResponse.
            switch (type)
            {
                case 6:
                    return jObject.ToObject(typeof(SoundUserResponse), serializer);
                case 4:
                case 5:
                    return jObject.ToObject(typeof(InputUserResponse), serializer);
                default:
                    return jObject.ToObject(typeof(ChoicesUserResponse), serializer);
            }
        }

        /// <summary>
        /// Matching only the interface keeps ToObject with a concrete class, and Serialize with a
        /// runtime value, from re-entering this converter.
        /// </summary>
        public override bool CanConvert(Type objectType) => objectType == typeof(IUserResponse);
    }
}
