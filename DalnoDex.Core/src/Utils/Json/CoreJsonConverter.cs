/*
 * Sets up one shared Newtonsoft.Json settings object and offers static helpers that serialize and
 * deserialize through it. The static constructor installs a resolver that can fill properties with
 * non-public setters. It also registers converters that choose a concrete class from a numeric
 * "type" field when the declared type is an interface or base class. Every helper reads the same
 * static Settings, so a formatting choice made by SerializeUserData stays in effect for later
 * calls.
 */
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Examination.Statements;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Models.UserData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Reflection;

namespace DalnoDex.Core.Utils.Json
{
    public class CoreJsonConverter
    {
        /// <summary>
        /// Static and mutable, so any change made through one helper is seen by every later call
        /// and by converters that use these settings.
        /// </summary>
        public static readonly JsonSerializerSettings Settings;

        static CoreJsonConverter()
        {
            Settings = new JsonSerializerSettings
            {
                ContractResolver = new PrivateSetterContractResolver(),
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
            };
            // ExaminationListItemConverter is not in this list, so these settings alone do not
            // route IMenuItem through it.
            Settings.Converters.Add(new UserResponseConverter());
            Settings.Converters.Add(new AnswerConverter());
            Settings.Converters.Add(new GroupStatementIndexConverter());
            Settings.Converters.Add(new StatementConverter());
        }

        public static string SerializeUserData(UserData userData, bool formatting = false)
        {
            // Overwrites the shared Formatting and leaves it there: after a call with the default
            // false, SerializeObject also emits unindented JSON even though the static constructor
            // chose Indented.
            Settings.Formatting = formatting ? Formatting.Indented : Formatting.None;

            return JsonConvert.SerializeObject(userData, Settings);
        }

        public static UserData DeserializeUserData(string json)
        {
            return JsonConvert.DeserializeObject<UserData>(json, Settings);
        }

        /// <summary>
        /// ExaminationListItemConverter uses this to parse an embedded JSON string, so that inner
        /// parse runs with the same resolver and converters.
        /// </summary>
        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }

        public static string SerializeObject(object o)
        {
            return JsonConvert.SerializeObject(o, Settings);
        }
    }
    /// <summary>
    /// typeの値に応じてIAnswerの具象型に変換する
    /// </summary>
    public class AnswerConverter : JsonConverter
    {
        /// <summary>
        /// ほとんど利用しない
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }

        /// <summary>
        /// The whole object is buffered as a JObject so "type" can be read before the class is
        /// chosen. The value is cast to string and parsed, so both 2 and "2" work; a missing or
        /// non-numeric type becomes -1. Example: type 5 falls in 4..5 and yields InputAnswer, while
        /// 7 or -1 yields null. ToObject with a concrete class does not come back here, because
        /// CanConvert matches only IAnswer itself.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject child = (JObject)serializer.Deserialize(reader);
            int answerTypeCode = int.TryParse((string)child["type"], out answerTypeCode) ? answerTypeCode : -1;
            if (1 <= answerTypeCode && answerTypeCode <= 3)
                return child.ToObject(typeof(ChoicesAnswer), serializer);

            if (4 <= answerTypeCode && answerTypeCode <= 5)
                return child.ToObject(typeof(InputAnswer), serializer);

            if (6 <= answerTypeCode && answerTypeCode <= 6)
                return child.ToObject(typeof(SoundAnswer), serializer);

            return null;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IAnswer);
        }
    }
    public class ExaminationListItemConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// WebAPI(Zenledor)側の不具合に対応するため、fixed_item_groupsを変換して読み込む
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject child = (JObject)serializer.Deserialize(reader);

            #region "fixed_item_groupsがString形式でWebAPIから来て文句が出る問題を回避するための応急処置"
            // The field must be a JSON string or null here; the cast to string throws if it
            // already arrived as an object. A string is parsed and put back as a JObject so
            // ToObject can bind it as structured data, and a missing field stays null.
            var fig = (string)child["fixed_item_groups"];
            child["fixed_item_groups"] = fig != null ? CoreJsonConverter.DeserializeObject<JObject>(fig) : null;
            #endregion

            return child.ToObject(typeof(ExaminationListItem), serializer);
        }

        public override bool CanConvert(Type objectType)
        {
            // Claims the IMenuItem interface, yet ReadJson always builds an ExaminationListItem,
            // whatever the JSON holds.
            return objectType == typeof(IMenuItem);
        }
    }

    internal class StatementConverter : JsonConverter
    {
        /// <summary>
        /// ほとんど利用しない
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject child = (JObject)serializer.Deserialize(reader);
            int statementTypeCode = int.TryParse((string)child["type"], out statementTypeCode) ? statementTypeCode : -1;

            // Same lookup as AnswerConverter: a missing or non-numeric type gives -1 and falls to
            // default, returning null. Code 3 has no class and throws NotSupportedException, which
            // aborts the whole deserialization.
            switch (statementTypeCode)
            {
                case 1:
                    return child.ToObject(typeof(TextStatement), serializer);
                case 2:
                    return child.ToObject(typeof(ImageStatement), serializer);
                case 3:
                    throw new NotSupportedException();
                case 4:
                    return child.ToObject(typeof(AudioStatement), serializer);
                case 5:
                    return child.ToObject(typeof(MovieStatement), serializer);
                case 6:
                    return child.ToObject(typeof(InputStatement), serializer);
                case 7:
                    return child.ToObject(typeof(DragInputStatement), serializer);
                case 8:
                    return child.ToObject(typeof(DragCardStatement), serializer);
                default:
                    return null;
            }
        }

        public override bool CanConvert(Type objectType)
        {
            // The comparison is exact, so subclasses such as TextStatement are bound normally by
            // ToObject without re-entering this converter.
            return objectType == typeof(Statement);
        }
    }

    public class PrivateSetterContractResolver : SnakeCaseContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty prop = base.CreateProperty(member, memberSerialization);
            // GetSetMethod(true) also finds private and other non-public setters, so such
            // properties become writable during deserialization. Fields, and properties with no
            // setter at all, keep what the base resolver decided.
            if (!prop.Writable)
            {
                var property = member as PropertyInfo;
                if (property != null)
                {
                    var hasPrivateSetter = property.GetSetMethod(true) != null;
                    prop.Writable = hasPrivateSetter;
                }
            }
            return prop;
        }
    }
}
