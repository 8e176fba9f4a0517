using System.Collections.Generic;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalnoDex.Core.Models.Setting
{
    /// <summary>
    /// The settings of one part: data-setting[part]["setting"] with the keys exam, display, color,
    /// pdf, finish and text. The UI texts start from the default-text JSON (an object with the keys
    /// of TextSetting); the setting's own "text" overrides them key by key.
    /// Display and Color hold WPF types and are built on first read.
    /// </summary>
    [JsonConverter(typeof(SettingConverter))]
    public class Setting
    {
        private readonly JToken _display;
        private readonly JToken _color;
        private DisplaySetting _displaySetting;
        private ColorSetting _colorSetting;

        public ExamSetting Exam { get; }
        public PdfSetting Pdf { get; }
        public FinishSetting Finish { get; }
        public TextSetting Text { get; }

        public DisplaySetting Display => _displaySetting ??= IsEmpty(_display)
            ? new DisplaySetting()
            : _display.ToObject<DisplaySetting>(JsonSerializer.Create(CoreJsonConverter.Settings));

        public ColorSetting Color => _colorSetting ??= new ColorSetting(_color);

        public Setting(JToken setting, string defaultTextJson)
        {
            var serializer = JsonSerializer.Create(CoreJsonConverter.Settings);
            Exam = new ExamSetting(setting["exam"]);
            _display = setting["display"];
            _color = setting["color"];
            Pdf = IsEmpty(setting["pdf"]) ? new PdfSetting() : setting["pdf"].ToObject<PdfSetting>(serializer);
            Pdf.PdfList ??= new List<PdfItem>();
            Finish = new FinishSetting(setting["finish"]);

            var text = string.IsNullOrEmpty(defaultTextJson) ? new JObject() : JObject.Parse(defaultTextJson.TrimStart('\uFEFF'));
            if (setting["text"] is JObject settingText)
            {
                text.Merge(settingText, new JsonMergeSettings { MergeNullValueHandling = MergeNullValueHandling.Ignore });
            }
            Text = text.ToObject<TextSetting>(serializer);
        }

        private static bool IsEmpty(JToken token)
        {
            return token == null || token.Type == JTokenType.Null;
        }
    }

    /// <summary>
    /// Reads a Setting from the JSON of a whole setting object (used by SkillDataSetting.Merge).
    /// </summary>
    public class SettingConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new System.NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            return token.Type == JTokenType.Null ? null : new Setting(token, null);
        }

        public override bool CanConvert(System.Type objectType)
        {
            return objectType == typeof(Setting);
        }
    }

    /// <summary>
    /// 終了時の設定
    /// </summary>
    public class FinishSetting
    {
        /// <summary>
        /// 終了前に通知ダイアログを出す (notification == 1)
        /// </summary>
        public bool Notification { get; }

        public FinishResultSetting Result { get; }

        public FinishSetting(JToken finish)
        {
            Notification = finish?["notification"] != null && finish["notification"].Type != JTokenType.Null && (int)finish["notification"] == 1;
            Result = new FinishResultSetting
            {
                Messages = ExaminationParser.ParseList<Statement, object>(finish?["result"]?["messages"])
            };
        }
    }

    /// <summary>
    /// 終了画面の設定
    /// </summary>
    public class FinishResultSetting
    {
        public List<Statement> Messages { get; set; }
    }

    /// <summary>
    /// UI texts. Field names are the JSON keys.
    /// </summary>
    public class TextSetting
    {
        public LabelTextSetting label { get; set; } = new LabelTextSetting();
        public ButtonTextSetting button { get; set; } = new ButtonTextSetting();
        public Dictionary<string, DialogTextSetting> dialog { get; set; } = new Dictionary<string, DialogTextSetting>();
        public StatementTextSetting statement { get; set; } = new StatementTextSetting();
        public StatementTextSetting index { get; set; }
    }

    public class LabelTextSetting
    {
        /// <summary>
        /// 残り時間の書式
        /// </summary>
        public string time { get; set; }

        /// <summary>
        /// 問題番号の書式 (&lt;C&gt; current, &lt;T&gt; total)
        /// </summary>
        public string current_question_index { get; set; }

        public string preparation_message { get; set; }
        public string record_message { get; set; }

        /// <summary>
        /// size12 to size20 and their display names, in order
        /// </summary>
        public Dictionary<string, string> font_sizes { get; set; } = new Dictionary<string, string>();
    }

    public class StatementTextSetting
    {
        public StatementHeaderTextSetting StatementHeader { get; set; } = new StatementHeaderTextSetting();
    }

    /// <summary>
    /// 問題見出しの書式: one statement / several statements
    /// </summary>
    public class StatementHeaderTextSetting
    {
        public string Single { get; set; }
        public string Multi { get; set; }
    }
}
