/*
 * Per-question data: a rating flag that defaults to 1, plus correct answer strings.
 */
namespace DalnoDex.Core.Models.Examination
{
    public class DebugQuestion
    {
        public int RatingFlag { get; set; } = 1;
        public string[] CorrectAnswer { get; set; }
    }
}
