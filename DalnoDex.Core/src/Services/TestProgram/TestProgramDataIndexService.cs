/*
 * Loads the index entry for one skill. The repository content is parsed by ResponseParser with the
 * optional common key, turned back into text, deserialised as a DataIndex, and then looked up by
 * the skill. The async method only runs the same work through Task.Run.
 */
using System;
using System.Threading.Tasks;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models.Index;
using DalnoDex.Core.Repositories;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;

namespace DalnoDex.Core.Services.TestProgram
{
    public class TestProgramDataIndexService
    {
        private readonly IExaminationRepository _repository;
        private readonly string _skill;
        private readonly string _commonKey;

        public TestProgramDataIndexService(IExaminationRepository repository, string skill, string commonKey = null)
        {
            _repository = repository;
            _skill = skill;
            _commonKey = commonKey;
        }

        public DataSkillIndex FetchIndex()
        {
            try
            {
                return CoreJsonConverter.DeserializeObject<DataIndex>(ResponseParser.Parse(_repository, _commonKey)
                    .ToString())[_skill];
            }
            catch (Exception ex)
            {
                // Every failure, including a failed skill lookup, is wrapped as CantReadDataIndex
                // with the cause kept as the inner exception.
                throw new CbtException(CbtExceptionType.CantReadDataIndex, ex);
            }
        }

        public Task<DataSkillIndex> FetchIndexAsync()
        {
            return Task.Run(() => FetchIndex());
        }
    }
}
