/*
 * Base content item of a question, with a value, type, order and optional expand text. It can be
 * created empty, from explicit values or from a dynamic JSON object, and its setters are private
 * to the class.
 */
using Newtonsoft.Json.Linq;

namespace DalnoDex.Core.Models.Examination
{
    public class Statement
    {
        public string Value { get; private set; }
        public StatementType Type { get; private set; }
        public string Expand { get; private set; }

        public int Order { get; private set; }

        public Statement()
        {
        }

        public Statement(int order, StatementType type, string value)
        {
            Order = order;
            Type = type;
            Value = value;
        }

        public Statement(dynamic statementJson)
        {
            Value = statementJson.value;
            // The JSON number is cast directly to StatementType, so it must match the enum's
            // values.
            Type = (StatementType)statementJson.type;
            Order = (int)statementJson.order;
            // Expand is copied only when the JSON provides it; otherwise it stays null.
            if (statementJson.expand != null)
            {
                Expand = statementJson.expand;
            }
        }
    }
}
