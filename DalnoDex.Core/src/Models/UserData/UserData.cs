/*
 * Holds one user's exam progress, timing, identifiers, responses and annotations, and turns itself
 * into JSON through CoreJsonConverter. The three TimeSet-related properties are computed on every
 * access from static TimeSyncUtil state, so they reflect global values rather than anything stored
 * per instance. Because they are get-only, Json.NET writes them but cannot set them back on
 * deserialization. Version is a const, so it is never serialized as a field.
 */
using DalnoDex.Core.Models.UserResponse;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;
using DalnoDex.Core.Utils.TimeSync;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DalnoDex.Core.Models.UserData
{
    /// <summary>
    /// ユーザの受験データ
    /// </summary>
    public class UserData
    {
        /// <summary>
        /// UserDataのバージョン - 不可逆な変更を行った場合下記を修正が必要
        /// </summary>
        public const string Version = "1.1";
        public string CurrentSkill;
        public int PartIndex;
        public int RemainTime;
        public string CurrentState;
        public int CurrentPageIndex;
        public int CurrentMainStatementIndex;
        public List<string> GroupStatementList;
        public DateTime StartDateTime;
        public DateTime EndDateTime;

        public FinishType FinishType;

        public int CurrentGroupStatementIndex;
        public int CurrentQuestionIndex;

        public string UserId;
        public string LoginId;
        public string MacAddress;
        public string GlobalId;
        public string ReservationId;
        /// <summary>
        /// 開始から経過した秒数
        /// </summary>
        public int ElapsedTime;
        /// <summary>
        /// 全てのパートを含む最大問題数
        /// </summary>
        public int MaxStatementCount;
        /// <summary>
        /// 受けた問題数
        /// </summary>
        public int DoneStatementCount;
        /// <summary>
        /// 全てのパートを含む最大設問数
        /// </summary>
        public int MaxResponsesCount;
        /// <summary>
        /// 開始時の問題数（0は残り全問を意味する）
        /// </summary>
        public int StatementCountOnStart;
        /// <summary>
        /// 前パートがstatementCount: noneの場合、過去に出題された問題数
        /// </summary>
        public int previousPartStatementCount;
        /// <summary>
        /// Nullable, so JSON null or an absent value leaves these unset rather than zero.
        /// </summary>
        public double? Theta;
        public int? Score;

        /// <summary>
        /// 再開フラグ
        /// </summary>
        public bool IsResume;
        public DateTime CreatedAt;
        public DateTime UpdatedAt;

        /// <summary>
        /// アプリ側で定義した追加パラメータ
        /// </summary>
        public string ExtParams;

        /// <summary>
        /// 試験開始時点の時刻情報
        /// </summary>
        public TimeSet FirstTimeSet => TimeSyncUtil.FirstTimeSet?.DeepClone();

        /// <summary>
        /// 直前の時刻情報 
        /// </summary>
        public TimeSet PreviousTimeSet => TimeSyncUtil.PreviousTimeSet?.DeepClone();

        /// <summary>
        /// 直前の経過時刻との差（サーバとクライアントの経過時刻の差、クライアント側の誤差を検知・補正）
        /// </summary>
        public TimeSpan PreviousElapsedTimeDiff => TimeSyncUtil.PreviousElapsedTimeDiff.DeepClone();

        /// <summary>
        /// 応答データ
        /// </summary>
        [JsonIgnore]
        public List<MainStatementUserResponse> Responses = new List<MainStatementUserResponse>();
        /// <summary>
        /// Responses and TotalResponses carry JsonIgnore, but QuestionResponses and
        /// TotalQuestionResponses do not, so under Json.NET only the question-level lists are
        /// written.
        /// </summary>
        public List<QuestionUserResponse> QuestionResponses = new List<QuestionUserResponse>();
        /// <summary>
        /// 応答データ
        /// </summary>
        [JsonIgnore]
        public List<MainStatementUserResponse> TotalResponses = new List<MainStatementUserResponse>();
        public List<QuestionUserResponse> TotalQuestionResponses = new List<QuestionUserResponse>();
        public List<string> ExposureList = new List<string>();
        /// <summary>
        /// Json.NET writes byte[] values as base64 strings, and reads them back the same way.
        /// </summary>
        public Dictionary<string, byte[]> InkDataMap { get; set; } = new Dictionary<string, byte[]>();
        public Dictionary<string, byte[]> TextPathDataMap { get; set; } = new Dictionary<string, byte[]>();
        /// <summary>
        /// Initialised to an empty string, not null, so a new instance serializes this field as "".
        /// </summary>
        public string ExamMemoData = "";
        public List<TextHighlightInfo> TextHighlightInfos { get; set; } = new List<TextHighlightInfo>();

        /// <summary>
        /// Serialization settings come from CoreJsonConverter, not from the default JsonConvert.
        /// </summary>
        public string ToJson()
        {
            return CoreJsonConverter.SerializeObject(this);
        }

        public T ReadExtParams<T>()
        {
            // Null or empty ExtParams returns default(T) without parsing; for example, T=int
            // yields 0 and a class type yields null.
            if (string.IsNullOrEmpty(ExtParams)) return default(T);
            // Uses JsonConvert with default settings, unlike ToJson; malformed JSON throws a
            // JsonException.
            return JsonConvert.DeserializeObject<T>(ExtParams);
        }
    }
}
