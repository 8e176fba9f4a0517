/*
 * A DataResponse that adds a map from string keys to DebugQuestion entries.
 */
using System.Collections.Generic;
using DalnoDex.Core.Utils;

namespace DalnoDex.Core.Models.Examination
{
    public class DebugQuestionResponse : DataResponse
    {
        public Dictionary<string, DebugQuestion> Questions { get; set; }
    }
}
