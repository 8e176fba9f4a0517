/*
 * Reads the data index for one skill. The repository's response is parsed with the optional common
 * key, deserialized into a DataIndex and indexed by the skill given at construction. The async
 * form only runs the synchronous fetch on a thread-pool thread.
 */
using System;
using System.Threading.Tasks;
using DalnoDex.Core.Clients;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models.Index;
using DalnoDex.Core.Repositories;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;

namespace DalnoDex.Core.Services.Examination
{
    public class DataIndexService
    {
        private readonly IExaminationRepository _repository;
        private readonly string _skill;
        private readonly string _commonKey;

        public DataIndexService(IExaminationRepository repository, string skill, string commonKey=null)
        {
            _repository = repository;
            _skill = skill;
            _commonKey = commonKey;
        }

        public DataSkillIndex FetchIndex()
        {
            // Any exception from parsing, deserializing or the skill lookup is wrapped as
            // CantReadDataIndex, with the original kept as the inner exception.
            try
            {
                var dataResponse = ResponseParser.Parse(_repository, _commonKey);

                return CoreJsonConverter.DeserializeObject<DataIndex>(dataResponse.ToString())[_skill];
            }
            catch (Exception e)
            {
                throw new CbtException(CbtExceptionType.CantReadDataIndex, e);
            }
        }

        public Task<DataSkillIndex> FetchIndexAsync()
        {
            return Task.Run(() => FetchIndex());
        }
    }
}
