/*
 * Reports the total remaining time without clamping, so it goes negative past the limit.
 */
namespace DalnoDex.Core.Domains.Timer
{
    public class RestExaminationTimer : TotalExaminationTimer
    {
        public override int DisplayRemainTime
        {
            get { return _totalTimeLimit - TotalElapsedTime; }
        }
    }
}
