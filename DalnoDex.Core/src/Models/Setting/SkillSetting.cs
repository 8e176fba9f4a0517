/*
 * Defines settings models for skills, guides, PDFs and button labels. A SkillDataSetting keeps its
 * raw setting as a JToken, and a DataSetting maps string keys to those entries. From that token, a
 * Setting is produced in one of two ways: by wrapping it together with optional default text, or
 * by merging extra JSON over a copy of it and deserializing the result. The remaining classes are
 * plain property bags.
 */
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DalnoDex.Core.Models.Setting
{
    /// <summary>
    /// Adds no members, so it behaves exactly like a string-keyed Dictionary of SkillDataSetting,
    /// including throwing on duplicate Add keys.
    /// </summary>
    public class DataSetting : Dictionary<string, SkillDataSetting>
    {
        
    }

    public class SkillDataSetting
    {
        public JToken Setting { get; protected set; }
        public string ExplainId { get; protected set; }

        public Setting GetSetting(string defaultTextJson = null)
        {
            return new Setting(Setting, defaultTextJson);
        }
        /// <summary>
        /// The bytes are decoded as UTF-8 and the resulting text is forwarded as defaultTextJson to
        /// the string overload.
        /// </summary>
        public Setting GetSetting(byte[] bytes)
        {
            return GetSetting(Encoding.UTF8.GetString(bytes));
        }

        /// <summary>
        /// Works on a fresh JObject parsed from Setting's text, so the stored token is untouched.
        /// Json.NET merges the argument into that copy: its non-null values replace matching
        /// properties, nested objects merge recursively, and arrays concatenate by default. For
        /// example, stored {"a":1,"b":2} merged with {"b":null,"c":3} yields {"a":1,"b":2,"c":3}.
        /// Both inputs must be JSON objects or JObject.Parse throws.
        /// </summary>
        public Setting Merge(string defaultJson)
        {
            var defaultSetting = JObject.Parse(Setting.ToString());
            defaultSetting.Merge(JObject.Parse(defaultJson), new JsonMergeSettings()
            {
                MergeNullValueHandling = MergeNullValueHandling.Ignore
            });
            return CoreJsonConverter.DeserializeObject<Setting>(defaultSetting.ToString());
        }
    }


    public class GuideSetting
    {
        public GuideType GuideType { get; set; }
        public IEnumerable<Statement> Items;
        public IEnumerable<GuideSetting> MultiList { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// True only when MultiList is non-null and yields at least one element; Count() enumerates
        /// the whole sequence to decide.
        /// </summary>
        public bool IsMulti => MultiList != null && MultiList.Count() > 0;
    }

    /// <summary>
    /// PDFに関する設定情報
    /// </summary>
    public class PdfSetting
    {
        /// <summary>
        /// PDFファイルリスト
        /// </summary>
        public IEnumerable<PdfItem> PdfList { get; set; }

        /// <summary>
        /// PDFタブ位置情報
        /// </summary>
        public PdfTabLayout PdfTabLayout { get; set; }
    }

    /// <summary>
    /// PDF情報
    /// </summary>
    public class PdfItem
    {
        /// <summary>
        /// PDFタブ情報
        /// </summary>
        public IEnumerable<PdfTabItem> Tabs { get; set; }

        /// <summary>
        /// PDFファイル名
        /// </summary>
        public string Pdf { get; set; }
    }

    /// <summary>
    /// PDFタブ情報
    /// </summary>
    public class PdfTabItem
    {
        /// <summary>
        /// 表示ページ
        /// </summary>
        public int Page { get; set; }

        /// <summary>
        /// タブ名
        /// </summary>
        public string Name { get; set; }
    }


    public class ButtonTextSetting
    {
        public string explain { get; set; }
        public string start_exam { get; set; }
        public string toggle_index { get; set; }
        public string finish_exam { get; set; }
        public string move_prev { get; set; }
        public string move_next { get; set; }
        public string toggle_mark { get; set; }
        public string toggle_comment { get; set; }
        public string close_exam { get; set; }
        public string score_report { get; set; }
        public string guide { get; set; }
        public string comment { get; set; }
    }
}
