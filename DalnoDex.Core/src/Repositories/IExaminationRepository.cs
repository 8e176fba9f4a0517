/*
 * Loads question data as one string, blocking or as a Task, and exposes a Name.
 */
using System.Threading.Tasks;

namespace DalnoDex.Core.Repositories
{
    /// <summary>
    /// 問題データの読み込みインタフェース
    /// </summary>
    public interface IExaminationRepository
    {
        string Load();

        Task<string> LoadAsync();

        string Name { get; }
    }
}
