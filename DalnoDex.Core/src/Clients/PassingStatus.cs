/*
 * Four display states, with NoDisplay as the zero value.
 */
namespace DalnoDex.Core.Clients
{
    public enum PassingStatus
    {
        NoDisplay = 0,
        NotPassing = 1,
        Passing = 2,
        NoDecision = 3,
    }
}
