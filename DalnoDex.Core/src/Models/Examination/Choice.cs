/*
 * Holds one answer choice of an exam question, built empty, from a bare value, or from a JSON
 * object whose fields are read dynamically.
 */
using DalnoDex.Core.Models.UserResponse;

namespace DalnoDex.Core.Models.Examination
{
    public class Choice
    {
        public string Value { get; private set; }
        public string Id { get; private set; }
        public string Type { get; private set; }

        public int RightAnswer { get; set; }

        public ChoiceUserResponse Response { get; set; }

        public Choice()
        {
        }

        public Choice(string value)
        {
            Value = value;
        }

        public Choice(dynamic choiceJson)
        {
            Value = choiceJson.value;
            Id = choiceJson.id;
            Type = choiceJson.type;
            RightAnswer = choiceJson.right_answer;
            // Passing this gives the response a reference back to its choice; the other
            // constructors leave Response null.
            Response = new ChoiceUserResponse(this);
        }
    }
}
