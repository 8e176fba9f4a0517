/*
 * Loads exam questions from the repository's parsed response: it merges sound lists into the raw
 * question JSON, deserializes the questions, then appends image statements and sets each main
 * statement's group id from the repository. The `data`, `sounds` and `images` fields are
 * themselves JSON text, so each is parsed a second time. Any failure reaches callers as a
 * `CbtException` of type `CantReadDataParted`, and the async entry point only runs the sync one on
 * the thread pool.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DalnoDex.Core.Repositories;
using DalnoDex.Core.Models.Examination;

using System.Threading.Tasks;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Exceptions;



namespace DalnoDex.Core.Services.Examination
{
    public class DataPartedService
    {
        /// <summary>
        /// Source of the response, passed to `ResponseParser` along with `_commonKey`; its `Name`
        /// also becomes every main statement's group statement id.
        /// </summary>
        private readonly IExaminationRepository _repository;
        private readonly string _commonKey;

        public DataPartedService(IExaminationRepository repository, string commonKey)
        {
            _repository = repository;
            _commonKey = commonKey;
        }

        /// <summary>
        /// Every exception from loading is rethrown as `CbtException(CantReadDataParted)` with the
        /// original as inner exception. That includes malformed JSON and a question with no main
        /// statements.
        /// </summary>
        public List<Question> FetchQuestions(IProgress<int> progress = null)
        {
            try
            {
                return _FetchQuestions();
            }
            catch (Exception ex)
            {
                throw new CbtException(CbtExceptionType.CantReadDataParted, ex);
            }
        }
        public Task<List<Question>> FetchQuestionsAsync(IProgress<int> progress = null)
        {
            // A failure faults the returned task, so awaiting it rethrows the same `CbtException`.
            return Task.Run(delegate
            {
                return FetchQuestions(progress);
            });
        }
        private List<Question> _FetchQuestions()
        {
            var sw = new Stopwatch();
            sw.Start();

            dynamic responseRoot = ResponseParser.ParseResponse(_repository, _commonKey);
            dynamic jsonObj = JObject.Parse((string)responseRoot["data"]);
            List<Question> questions;
            dynamic soundObj;
            // サウンドデータを取得する
            if (responseRoot["sounds"] != null)
            {
                // Only a JSON object keyed by statement id counts as sound data. A null or array
                // result is discarded, and the question loop then adds nothing.
                soundObj = JsonConvert.DeserializeObject((string)responseRoot["sounds"]);
                if (soundObj == null || soundObj.Type == JTokenType.Array)
                {
                    soundObj = null;
                }
                foreach (var question in jsonObj.questions)
                {
                    foreach (var main in question.main_statements)
                    {
                        // For example, sounds `{"s1":["a.mp3","b.mp3"]}` give the main statement
                        // with id `s1` a `sound_data` of `["a.mp3","b.mp3"]`. Existing entries are
                        // kept, and the new ones are appended after them.
                        if (soundObj != null && soundObj[(string)main.statement_id] != null)
                        {
                            JToken sounds = soundObj[(string)main.statement_id];
                            if (main.sound_data == null)
                            {
                                // Creates the array first so the appends below have a target.
                                main["sound_data"] = new JArray();
                            }
                            foreach (var sound in sounds)
                            {
                                main["sound_data"].Add((string)sound);
                            }
                        }
                    }
                }
            }

            // Sounds are merged while the questions are still raw JSON, so the added `sound_data`
            // entries are part of the text handed to the deserializer.
            var questionsJson = jsonObj["questions"].ToString();

            questions = Utils.Json.CoreJsonConverter.DeserializeObject<List<Question>>(questionsJson);
            // 画像データを取得する
            if (responseRoot["images"] != null)
            {
                dynamic imgObj = JObject.Parse((string)responseRoot["images"]);
                foreach (var question in questions)
                {
                    // Common statements are looked up by the first main statement's id only.
                    // `First()` throws on an empty list, and `FetchQuestions` wraps that throw.
                    var mainStatementId = question.MainStatements.First().StatementId;
                    // 共通文章を取得
                    if (imgObj != null && imgObj.common_statements_data != null && ((JToken)imgObj.common_statements_data).Type == JTokenType.Object && imgObj.common_statements_data[mainStatementId] != null)
                    {
                        // Each image section is used only when it exists, is a JSON object and has
                        // an entry for the id. Parsed statements are appended after any already on
                        // the question.
                        List<Statement> common = ExaminationParser.ParseList<Statement, dynamic>(imgObj.common_statements_data[mainStatementId]);
                        question.CommonStatements.AddRange(common);

                    }
                    foreach (var main in question.MainStatements)
                    {
                        // 本文を取得 
                        if (imgObj != null && imgObj.main_statements_data != null && ((JToken)imgObj.main_statements_data).Type == JTokenType.Object && imgObj.main_statements_data[main.StatementId] != null)
                        {
                            List<Statement> statements = ExaminationParser.ParseList<Statement, dynamic>(imgObj.main_statements_data[main.StatementId]);
                            main.Statements.AddRange(statements);
                        }
                        // Sub statements are keyed by the same main statement id as
                        // `main_statements_data`.
                        if (imgObj != null && imgObj.sub_statements_data != null && ((JToken)imgObj.sub_statements_data).Type == JTokenType.Object && imgObj.sub_statements_data[main.StatementId] != null)
                        {
                            List<Statement> subStatements = ExaminationParser.ParseList<Statement, dynamic>(imgObj.sub_statements_data[main.StatementId]);
                            main.SubStatements.AddRange(subStatements);
                        }
                    }
                }
            }
            foreach (var question in questions)
            {
                // The repository is named for the group statement id that ends its path.
                foreach (var main in question.MainStatements)
                {
                    // Overwrites any group statement id that came from the JSON.
                    main.GroupStatementId = _repository.Name;
                }
            }
            sw.Stop();
            // The logged time covers the whole load, from response parsing through all merges.
            Logger.Info("load time = " + sw.ElapsedMilliseconds + " ms");
            return questions;


        }
    }
}
