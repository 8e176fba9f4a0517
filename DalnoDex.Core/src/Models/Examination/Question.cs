/*
 * Data model for one question: context and common statements, main statements with their answers,
 * comments and per-question settings. It computes SHA-1 digests of its serialized comment lists
 * and reports whether every answer in its main statements has been answered.
 */
using System.Collections.Generic;
using System.Linq;
using DalnoDex.Core.Utils;
using Newtonsoft.Json;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Models.UserResponse;
using DalnoDex.Core.Utils.Json;

namespace DalnoDex.Core.Models.Examination
{
    public class Question
    {
        public int Order { get; set; }
        public int UseContext { get; set; }
        public UseCommonType UseCommon { get; set; }
        public List<Statement> ContextStatements { get; set; }
        public List<Statement> CommonStatements { get; set; }
        public int CommonStatementHeight { get; set; }
        public QuestionUserResponse QuestionUserResponse { get; set; }
        public string QuestionName { get; set; }

        public int Time { get; set; }

        public bool IsRequreAnswer { get; set; }

        [JsonProperty("multi_comments")]
        public List<GuideSetting> MultiComments { get; set; }

        /// <summary>
        /// Recomputed on every access by serializing Comments to JSON and hashing the result, so
        /// equal contents give equal digests; Comments is get-only and initialized, so it is never
        /// null.
        /// </summary>
        public string CommentHash => HashUtil.Sha1Digest(CoreJsonConverter.SerializeObject(Comments));

        /// <summary>
        /// Unlike CommentHash, a null MultiComments gives an empty string instead of a digest.
        /// </summary>
        public string MultiCommentHash => MultiComments == null ? string.Empty : HashUtil.Sha1Digest(CoreJsonConverter.SerializeObject(MultiComments));

        /// <summary>
        /// IntToBoolConverter maps the integer JSON field explanation onto this bool.
        /// </summary>
        [JsonProperty("explanation")]
        [JsonConverter(typeof(IntToBoolConverter))]
        public bool IsExplanation { get; set; }

        public List<MainStatement> MainStatements { get; } = new List<MainStatement>();
        public List<Statement> Comments { get; } = new List<Statement>();

        public bool IsAnsweredForAll
        {
            get
            {
                if (MainStatements == null)
                {
                    return true;
                }
                // Collects every answer from each main statement whose Answers list is not null. A
                // null answer or a null Response counts as answered, and when there are no answers
                // at all, All returns true.
                return MainStatements
                    .Where(mainStatement => mainStatement.Answers != null)
                    .SelectMany(mainStatement => mainStatement.Answers, (mainStatement, answer) => answer)
                    .All(answer => answer == null || answer.Response == null || answer.Response.IsAnswered);
            }
        }
    }
}
