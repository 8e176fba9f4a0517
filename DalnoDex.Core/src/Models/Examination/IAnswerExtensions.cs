/*
 * Tells whether an answer's statement gets a line break, based on its integer flag.
 */
namespace DalnoDex.Core.Models.Examination
{
    public static class IAnswerExtensions
    {
        /// <summary>
        /// 改行が挿入される設問か？
        /// </summary>
        /// <param name="answer"></param>
        /// <returns></returns>
        public static bool HasStatementLineBreak(this IAnswer answer)
        {
            // Only 1 counts; 0 or any other value means no break.
            return answer.StatementLinebreak == 1;
        }
    }
}
