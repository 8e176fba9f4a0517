/*
 * Timer variant that adds nothing to ExaminatoinTimerBase; the factory returns it for MODE_3_NONE.
 */
namespace DalnoDex.Core.Domains.Timer
{
    class DisabledExaminationTimer : ExaminatoinTimerBase
    {
        public DisabledExaminationTimer()
        { }
    }
}
