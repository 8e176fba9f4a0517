/*
 * Data holder for one main statement of a question: its identifiers, audio control and sound data,
 * answers, content and sub-statements, order, image stretch setting and the user's response.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using DalnoDex.Core.Models.UserResponse;
using DalnoDex.Core.Utils;

namespace DalnoDex.Core.Models.Examination
{
    public class MainStatement
    {
        public string GroupStatementId { get; set; }

        public string StatementId { get; set; }
        public string AudioControl { get; set; }

        public List<string> SoundData { get; set; }
        /// <summary>
        /// May be null; Question.IsAnsweredForAll skips any main statement whose Answers list is
        /// null.
        /// </summary>
        public List<IAnswer> Answers { get; set; }
        public List<Statement> Statements { get; set; }

        public List<Statement> SubStatements { get; set; }
        public int Order { get; set; }
        public int ImageStretch { get; set; }
        public MainStatementUserResponse MainStatementUserResponse { get; set; }

        public int TotalMainStatementIndex { get; set; }
        public int RatingFlag { get; set; }

        public string IndexTitle { get; set; }
    }
}
