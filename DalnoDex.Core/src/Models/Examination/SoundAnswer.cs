/*
 * Answer model for a sound item. The constructor fixes Type to 6 and Direction to 1 and starts an
 * empty SoundUserResponse.
 */
using DalnoDex.Core.Models.UserResponse;

namespace DalnoDex.Core.Models.Examination
{
    public class SoundAnswer : IAnswer
    {
        /// <summary>
        /// Settable, so a caller can replace the SoundUserResponse created in the constructor.
        /// </summary>
        public IUserResponse Response { get; set; }

        public int Direction { get; private set; }

        public int Type { get; private set; }

        public int Order { get; private set; }
        public string Indication { get; set; }
        public string PreAnswerStatement { get; set; }
        public int StatementLinebreak { get; set; }

        public SoundAnswer()
        {
            Type = 6;
            Direction = 1;
            Response = new SoundUserResponse();
        }
    }
}
