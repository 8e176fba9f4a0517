/*
 * Carries a status, an exam time that may be null, and an error message that may be null.
 */
using DalnoDex.Core.Annotations;

namespace DalnoDex.Core.Models.Examination;

public class ForceTimeResponse
{
    public ResponseStatusType Status { get; set; }
    public int? ForceExamTime { get; set; }
    [CanBeNull]
    public string ErrorMessage { get; set; }
}
