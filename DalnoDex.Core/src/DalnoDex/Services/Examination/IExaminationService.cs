/*
 * Offers blocking and Task-based forms of the same fetch, each reporting progress as integers
 * through the supplied IProgress.
 */
using System;
using System.Threading.Tasks;
using DalnoDex.Models;

namespace DalnoDex.Services.Examination
{
    /// <summary>
    /// 試験試行で必要な情報を配信から取得する機能を司ります
    /// </summary>
    public interface IExaminationService
    {
        ExaminationData FetchExaminationData(IProgress<int> progress);

        Task<ExaminationData> FetchExaminationDataAsync(IProgress<int> progress);
    }
}
