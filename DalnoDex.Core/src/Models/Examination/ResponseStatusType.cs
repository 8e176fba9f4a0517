/*
 * Two response states, with Unknown as the zero value.
 */
namespace DalnoDex.Core.Models.Examination
{
    public enum ResponseStatusType
    {
        Unknown = 0,
        Success = 1,
    }
}
