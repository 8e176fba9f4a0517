/*
 * Supplies examination data by loading the repository's whole response and handing it to
 * ExaminationParser with the caller's progress reporter; the async form runs that same blocking
 * work on the thread pool.
 */
using DalnoDex.Core.Repositories;
using DalnoDex.Core.Utils;
using DalnoDex.Models;
using DalnoDex.Services.Examination;
using System;
using System.Threading.Tasks;

namespace DalnoDex.Core.Services.Examination
{
    public class DemoExaminationService : IExaminationService
    {
        private readonly IExaminationRepository _repository;

        public DemoExaminationService(IExaminationRepository repository)
        {
            _repository = repository;
        }

        public ExaminationData FetchExaminationData(IProgress<int> progress)
        {
            var response = _repository.Load();
            return ExaminationParser.Parse(response, progress);
        }

        public Task<ExaminationData> FetchExaminationDataAsync(IProgress<int> progress)
        {
            return Task.Run(() => FetchExaminationData(progress));
        }
    }
}
