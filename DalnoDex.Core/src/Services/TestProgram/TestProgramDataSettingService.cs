/*
 * Builds the Setting for one skill from repository data and forces it into a fixed practice
 * configuration before handing it to Setting. The parsed setting node is edited in place: the exam
 * mode and time are overwritten, and the finish block is replaced with a single end-of-practice
 * message. The async method runs the same work through Task.Run.
 */
using System;
using System.Threading.Tasks;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Repositories;
using DalnoDex.Core.Utils;
using Newtonsoft.Json.Linq;

namespace DalnoDex.Core.Services.TestProgram
{
    public class TestProgramDataSettingService
    {
        private readonly IExaminationRepository _repository;
        private readonly string _skill;
        private readonly string _commonKey;

        public TestProgramDataSettingService(IExaminationRepository repository, string skill, string commonKey = null)
        {
            _repository = repository;
            _skill = skill;
            _commonKey = commonKey;
        }

        public Setting FetchSetting(string defaultTextJson = null)
        {
            try
            {
                var setting = ResponseParser.Parse(_repository, _commonKey)[_skill]["setting"];
                // Both writes assume an exam object exists; if it is missing, the indexer yields
                // null and the resulting NullReferenceException is wrapped as CantReadDataSetting
                // below.
                setting["exam"]["mode"] = 3;
                setting["exam"]["time"] = 0;
                setting["finish"] = JObject.Parse(@"{
                ""notification"": ""0"",
                ""result"": {
                    ""messages"": [
                        {
                            ""order"": 1,
                            ""type"": 1,
                            ""value"": ""This is the end of the practice question activity. Press the \""Next\"" button to continue.""
                        }
                    ]
                }
}");
                return new Setting(setting, defaultTextJson);
            }
            catch (Exception ex)
            {
                throw new CbtException(CbtExceptionType.CantReadDataSetting, ex);
            }
        }

        public Task<Setting> FetchSettingAsync(string defaultTextJson = null)
        {
            return Task.Run(() => FetchSetting(defaultTextJson));
        }
    }
}
