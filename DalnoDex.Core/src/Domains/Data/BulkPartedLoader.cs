/*
 * Gathers question data from several examination repositories, each read through a
 * DataPartedService built with the shared key, and reports progress while doing so. Callers read
 * Maximum and Loaded, or handle ProgressEvent after each repository finishes. The two
 * LoadQuestions overloads work through repositories one after another and flatten the questions
 * into one list. LoadGroupStatementList fetches in parallel and wraps each repository in a
 * RemoteGroupStatement. Loaded is only ever incremented here, so it keeps counting across calls on
 * the same instance.
 */
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Repositories;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Services.Examination;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalnoDex.Core.Domains.Data
{
    public class BulkPartedLoader
    {
        /// <summary>
        /// Handed to every DataPartedService this loader creates; it stays null when the
        /// constructor argument is omitted.
        /// </summary>
        private readonly string _commonKey;

        public int Maximum;

        public int Loaded;

        public BulkPartedLoader(IEnvironmentService environmentService, string commonKey = null)
        {
            _commonKey = commonKey;
            this.EnvironmentService = environmentService;
        }

        /// <summary>
        /// Resolves each group id to a parted data path, reads it from a file repository, and
        /// appends its questions in the order of groupStatementIds. ProgressEvent fires after each
        /// group, and CompleteEvent fires once after the loop.
        /// </summary>
        public async Task<List<Question>> LoadQuestions(string path, List<string> groupStatementIds)
        {
            this.Maximum = groupStatementIds.Count;
            var questions = new List<Question>();
            foreach (var groupStatementId in groupStatementIds)
            {
                var repository = new FileExaminationRepository(EnvironmentService.GetDataPartedPath(path, groupStatementId));
                var service = new DataPartedService(repository, _commonKey);
                var groupQuestions = await service.FetchQuestionsAsync();
                questions.AddRange(groupQuestions);
                this.Loaded++;
                if (ProgressEvent != null)
                {
                    ProgressEvent();
                }
            }
            if(CompleteEvent != null)
            {
                CompleteEvent();
            }
            return questions;
        }

        /// <summary>
        /// Same sequential flow as the path-based overload, but it takes ready-made repositories
        /// instead of building file repositories from ids.
        /// </summary>
        public async Task<List<Question>> LoadQuestions(List<IExaminationRepository> examinationRepositories)
        {
            this.Maximum = examinationRepositories.Count;
            var questions = new List<Question>();
            foreach (var examinationRepository in examinationRepositories)
            {
                var service = new DataPartedService(examinationRepository, _commonKey);
                var groupQuestions = await service.FetchQuestionsAsync();
                questions.AddRange(groupQuestions);
                this.Loaded++;
                if (ProgressEvent != null)
                {
                    ProgressEvent();
                }
            }
            if (CompleteEvent != null)
            {
                CompleteEvent();
            }
            return questions;
        }

        /// <summary>
        /// Unlike the LoadQuestions overloads, this raises ProgressEvent but never CompleteEvent.
        /// Maximum counts the sequence once here, and PLINQ enumerates it again below.
        /// </summary>
        public async Task<GroupStatementList> LoadGroupStatementList(IEnumerable<IExaminationRepository> repositories)
        {
            Maximum = repositories.Count();

            var tasks = repositories
                .AsParallel()
                .AsOrdered()
                .Select(async repository =>
                {
                    var service = new DataPartedService(repository, _commonKey);
                    var questions = await service.FetchQuestionsAsync();
                    var remoteGroupStatement = new RemoteGroupStatement(repository.Name, questions, service);
                    Loaded++;
                    ProgressEvent?.Invoke();
                    return remoteGroupStatement;
                });
            // WhenAll returns results in task order and faults if any fetch fails, so one failing
            // repository fails the whole load.
            var tr = Task.WhenAll(tasks);
            await tr;
            var list = new GroupStatementList();
            list.AddRange(tr.Result);
            return list;
        }

        public IEnvironmentService EnvironmentService { get; private set; }

        public delegate void ProgressDelegate();

        public delegate void CompleteDelegate();

        public event ProgressDelegate ProgressEvent;

        public event CompleteDelegate CompleteEvent;
    }
}
