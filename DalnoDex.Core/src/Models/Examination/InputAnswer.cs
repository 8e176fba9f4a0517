/*
 * Answer model for an input item that implements IAnswer. It can be created empty, or from a
 * dynamic JSON object that sets the type and IME and starts an empty InputUserResponse.
 */
using System;
using Newtonsoft.Json.Linq;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Models.UserResponse;
using DalnoDex.Core.Utils;

namespace DalnoDex.Core.Models.Examination
{
    public class InputAnswer : IAnswer
    {
        public int Type { get; set; }
        public int Order { get; set; }
        public int Direction { get; set; }
        public IUserResponse Response { get; set; }
        public string Indication { get; set; }
        public string Ime { get; private set; }
        public string PreAnswerStatement { get; set; }
        public int StatementLinebreak { get; set; }
        public InputSetting Input { get; set; }

        public string RightAnswer { get; set; }

        public InputAnswer()
        {
        }
        /// <summary>
        /// Reads only type and ime from the JSON; Order, Indication, Input and the other properties
        /// keep their defaults for the caller to fill in.
        /// </summary>
        public InputAnswer(dynamic answerJson)
        {
            Type = (int)answerJson.type;
            // Direction is fixed at 1 here, the same value SoundAnswer uses.
            Direction = 1;
            Response = new InputUserResponse();
            // Ime has a private setter, so this constructor is the only place that sets it.
            Ime = answerJson.ime;
        }
    }
}
