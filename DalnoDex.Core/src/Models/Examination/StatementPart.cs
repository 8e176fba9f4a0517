/*
 * Defines a choice-based answer with its choices, layout integers and shuffle flag, plus an
 * internal factory that reads an answer's JSON type field as either a string or an integer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using DalnoDex.Core.Models.UserResponse;
using Newtonsoft.Json.Linq;

namespace DalnoDex.Core.Models.Examination
{
    public class ChoicesAnswer : IAnswer
    {
        public List<Choice> Choices { get; set; }
        public int Direction { get; set; }
        public string Indication { get; set; }
        public string PreAnswerStatement { get; set; }
        public int StatementLinebreak { get; set; }
        public int Type { get; set; }
        public int Order { get; set; }

        public int ChoiceShuffle { get; set; }
        /// <summary>
        /// Only a value of 1 turns shuffling on.
        /// </summary>
        public bool NeedsChoiceShuffle => ChoiceShuffle == 1;

        public IUserResponse Response { get; set; }

        /// <summary>
        /// Id of the first choice whose RightAnswer is 1, or null if there is none; throws if
        /// Choices is null.
        /// </summary>
        public string RightAnswerId => Choices.Where(choice => choice.RightAnswer == 1).Select(choice => choice.Id).FirstOrDefault();
    }

    internal class AnswerFactory
    {
        public static IAnswer? Create(dynamic answerJson)
        {
            // The type may arrive as a JSON string or a number, so the token kind is checked
            // before reading it; the string "3", for example, parses to 3.
            if (answerJson.type.Type == JTokenType.String)
            {
                // typeが空文字だとParseに失敗してしまう。
                if (answerJson.type == "")
                    return null;
                var type = int.Parse((string)answerJson.type);
            }
            else if (answerJson.type is int)
            {
                int type = answerJson.type;
            }
            return null;
        }
    }
}
