/*
 * No member is 0, so a zero-initialized field holds an unnamed value.
 */
namespace DalnoDex.Core.Models.Index
{
    public enum UnscoreFlagType
    {
        Scored = 1,
        Unscored = 9,
    }
}
