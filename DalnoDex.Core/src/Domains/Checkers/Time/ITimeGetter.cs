/*
 * Supplies the current time asynchronously as a DateTime.
 */
using System;
using System.Threading.Tasks;

namespace DalnoDex.Core.Domains.Checkers.Time
{
    public interface ITimeGetter
    {
        Task<DateTime> GetTimeAsync();
    }
}
