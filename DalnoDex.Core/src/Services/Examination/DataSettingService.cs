/*
 * Reads one skill's section out of a JSON settings object and turns its parts into typed results.
 * ResponseParser builds the object from the repository and common key on the first Fetch call and
 * keeps it in _data, so later calls on the same instance reuse it. Each Fetch method picks the
 * node under _skill and one child key. Most of them wrap any failure in a CbtException of type
 * CantReadDataSetting, while FetchSubjectType lets errors through. The Async variants only move
 * the synchronous calls onto the thread pool.
 */
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Repositories;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalnoDex.Core.Services.Examination
{
    public class DataSettingService
    {
        private readonly IExaminationRepository _repository;
        private readonly string _skill;
        private readonly string _commonKey;
        private JObject _data;

        public DataSettingService(IExaminationRepository repository, string skill, string commonKey = null)
        {
            _repository = repository;
            _skill = skill;
            _commonKey = commonKey;
        }

        private void Load()
        {
            // Parsing happens once per instance; if the parser returns null, the next call tries
            // again.
            if (_data == null)
            {
                _data = ResponseParser.Parse(_repository, _commonKey);
            }
        }

        public Setting FetchSetting(string defaultTextJson = null)
        {
            try
            {
                Load();
                // A missing skill property reads as null from the JObject indexer, and is turned
                // into a specific error here instead of a null dereference further down.
                if (_data[_skill] == null)
                {
                    throw new CbtException(CbtExceptionType.CantReadDataSetting, (Exception)null, $"settingsに存在しないpart\"{_skill}\"を指定します。");
                }
                return new Setting(_data[_skill]["setting"], defaultTextJson);
            }
            catch (CbtException)
            {
                // Rethrown as is so the error raised above is not wrapped a second time by the
                // general handler below.
                throw;
            }
            catch (Exception ex)
            {
                throw new CbtException(CbtExceptionType.CantReadDataSetting, ex);
            }
        }

        public string FetchExplainId()
        {
            try
            {
                Load();
                // A skill missing from the data makes the indexer chain throw, which becomes
                // CantReadDataSetting; a missing explain_id under an existing skill yields null.
                return (string)_data[_skill]["explain_id"];
            }
            catch (Exception ex)
            {
                throw new CbtException(CbtExceptionType.CantReadDataSetting, ex);
            }
        }

        public FixedItemGroupList FetchFixedItemGroups()
        {
            try
            {
                Load();
                var dict = CoreJsonConverter.DeserializeObject<Dictionary<string, List<List<Dictionary<string, string>>>>>(_data[_skill]["fixed_item_groups"].ToString());
                var fixedItemGroupList = new FixedItemGroupList
                {
                    Items = new Dictionary<string, List<List<string>>>()
                };
                foreach (var pair in dict)
                {
                    // Only each object's item_group_id is kept, so
                    // {"A":[[{"item_group_id":"x"},{"item_group_id":"y"}],[{"item_group_id":"z"}]]}
                    // becomes A → [[x, y], [z]]; an object without that key throws
                    // KeyNotFoundException, reported as CantReadDataSetting.
                    fixedItemGroupList.Items[pair.Key] = pair.Value.Select(x => x.Select(y => y["item_group_id"]).ToList()).ToList();
                }
                return fixedItemGroupList;
            }
            catch (Exception ex)
            {
                throw new CbtException(CbtExceptionType.CantReadDataSetting, ex);
            }
        }

        public FtItemGroupList FetchFtItemGroups()
        {
            try
            {
                Load();
                // Two levels of keys over a list of objects:
                // {"P":{"Q":[{"item_group_id":"a"},{"item_group_id":"b"}]}} becomes P → Q → [a,
                // b].
                var outerDict = CoreJsonConverter.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, string>>>>>(_data[_skill]["ft_item_groups"].ToString());
                var ftItemGroupList = new FtItemGroupList();
                foreach (var outerPair in outerDict)
                {
                    var inner = new Dictionary<string, List<string>>();
                    foreach (var innerPair in outerPair.Value)
                    {
                        inner[innerPair.Key] = innerPair.Value.Select(x => x["item_group_id"]).ToList();
                    }
                    ftItemGroupList[outerPair.Key] = inner;
                }
                return ftItemGroupList;
            }
            catch (Exception ex)
            {
                throw new CbtException(CbtExceptionType.CantReadDataSetting, ex);
            }
        }

        public Dictionary<string, List<string>> FetchFtSkillItemGroups()
        {
            try
            {
                Load();
                // Reads the same ft_item_groups node as FetchFtItemGroups but as a flat
                // key-to-string-list map, so it succeeds only when the node has that shape; any
                // other shape fails deserialization and is reported as CantReadDataSetting.
                return CoreJsonConverter.DeserializeObject<Dictionary<string, List<string>>>(_data[_skill]["ft_item_groups"].ToString());
            }
            catch (Exception ex)
            {
                throw new CbtException(CbtExceptionType.CantReadDataSetting, ex);
            }
        }

        public int FetchSubjectType()
        {
            // Has no wrapping, so a failure to read the value is thrown as is.
            Load();
            return (int)_data[_skill]["subject_type"];
        }

        /// <summary>
        /// Runs the blocking fetch on the thread pool; a CbtException thrown inside surfaces when
        /// the task is awaited.
        /// </summary>
        public Task<Setting> FetchSettingAsync(string defaultTextJson = null)
        {
            return Task.Run(() => FetchSetting(defaultTextJson));
        }

        public Task<string> FetchExplainIdAsync()
        {
            return Task.Run(() => FetchExplainId());
        }

        public Task<FixedItemGroupList> FetchFixedItemGroupsAsync()
        {
            return Task.Run(() => FetchFixedItemGroups());
        }

        public Task<FtItemGroupList> FetchFtItemGroupsAsync()
        {
            return Task.Run(() => FetchFtItemGroups());
        }
    }
}
