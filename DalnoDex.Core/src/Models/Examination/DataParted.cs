/*
 * Builds an exam response from a data JSON payload plus optional sound and image JSON. Sound ids
 * are merged into the raw question JSON before it is deserialized. Image statements are added
 * afterwards to the typed Question objects, matched by statement id. Every main statement then
 * gets the group id, and the top-level fields are read from the same modified JSON.
 */
using DalnoDex.Core.Clients;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalnoDex.Core.Models.Examination
{
    public class DataParted : ICbtResponse
    {
        public string Status { get; protected set; }
        public string ErrorMessage { get; protected set; }
        public string Certification { get; protected set; }
        public IEnumerable<Question> Questions { get; protected set; }

        public static DataParted Create(IDataResponse dataResponse, string groupStatementId)
        {
            dynamic jObject = JObject.Parse(dataResponse.Data);
            List<Question> questions;

            if (dataResponse.Sounds is not null)
            {
                dynamic sounds = JsonConvert.DeserializeObject(dataResponse.Sounds);
                // A sounds payload that is null or a JSON array is treated as having no sounds;
                // only an object keyed by statement id is used.
                if (sounds == null || sounds.Type == JTokenType.Array)
                    sounds = null;

                foreach (var questionJson in jObject.questions)
                {
                    foreach (var mainStatementJson in questionJson.main_statements)
                    {
                        if (sounds != null && sounds[(string)mainStatementJson.statement_id] != null)
                        {
                            JToken soundIds = sounds[(string)mainStatementJson.statement_id];
                            // The sound_data array is created only when it is absent, so any ids
                            // already in the payload are kept and new ones are appended after
                            // them. For example, existing ["a"] with sounds {"s1":["b"]} for
                            // statement s1 gives ["a","b"].
                            if (mainStatementJson.sound_data == null)
                                mainStatementJson["sound_data"] = new JArray();
                            foreach (string soundId in soundIds)
                            {
                                mainStatementJson["sound_data"].Add(soundId);
                            }
                        }
                    }
                }
            }
            // Writing the modified questions back to text lets the usual CoreJsonConverter mapping
            // turn the merged sound_data into Question objects.
            var data = jObject["questions"].ToString();
            questions = CoreJsonConverter.DeserializeObject<List<Question>>(data);

            if (dataResponse.Images is not null)
            {
                dynamic imageJsons = JObject.Parse(dataResponse.Images);

                foreach (var question in questions)
                {
                    // Common statements are looked up by the first main statement's id only. First
                    // throws if a question has no main statements.
                    string mainStatementId = question.MainStatements.First().StatementId;

                    // Each image section is applied only when it is a JSON object that holds the
                    // id; missing or non-object sections are skipped.
                    if (imageJsons != null && imageJsons.common_statements_data != null && ((JToken)imageJsons.common_statements_data).Type == JTokenType.Object && imageJsons.common_statements_data[mainStatementId] != null)
                    {
                        List<Statement> commonStatementsData = ExaminationParser.ParseList<Statement, object>(imageJsons.common_statements_data[mainStatementId]);
                        question.CommonStatements.AddRange(commonStatementsData);
                    }

                    foreach (var mainStatement in question.MainStatements)
                    {
                        if (imageJsons != null && imageJsons.main_statements_data != null && ((JToken)imageJsons.main_statements_data).Type == JTokenType.Object && imageJsons.main_statements_data[mainStatement.StatementId] != null)
                        {
                            List<Statement> mainStatementData = ExaminationParser.ParseList<Statement, object>(imageJsons.main_statements_data[mainStatement.StatementId]);
                            mainStatement.Statements.AddRange(mainStatementData);
                        }

                        if (imageJsons != null && imageJsons.sub_statements_data != null && ((JToken)imageJsons.sub_statements_data).Type == JTokenType.Object && imageJsons.sub_statements_data[mainStatement.StatementId] != null)
                        {
                            List<Statement> subStatementData = ExaminationParser.ParseList<Statement, object>(imageJsons.sub_statements_data[mainStatement.StatementId]);
                            mainStatement.SubStatements.AddRange(subStatementData);
                        }
                    }
                }
            }
            foreach (var question in questions)
            {
                foreach (var mainStatement in question.MainStatements)
                {
                    // This overwrites any group id that came from the payload.
                    mainStatement.GroupStatementId = groupStatementId;
                }
            }
            // The deserialized Questions here lack the image statements and group ids, so they are
            // replaced with the enriched list.
            DataParted parted = CoreJsonConverter.DeserializeObject<DataParted>(jObject.ToString());
            parted.Questions = questions;
            return parted;
        }
    }
}
