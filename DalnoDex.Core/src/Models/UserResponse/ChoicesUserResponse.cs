/*
 * Multiple-choice answer: selected IDs live in Choices, and the response counts as answered once
 * at least one is chosen.
 */
using System.Collections.Generic;
using DalnoDex.Core.Utils.Json;
namespace DalnoDex.Core.Models.UserResponse {
    public class ChoicesUserResponse : UserResponseBase {
        public List<string> Choices = new List<string>();
        public List<string> ChoiceShuffledOrder;
        public override bool IsAnswered => Choices.Count > 0;
        public string ToJson() {
            return CoreJsonConverter.SerializeObject(this);
        }
    }
}
