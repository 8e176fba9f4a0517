/*
 * Drives a preview that moves question by question over a shared list of group statements. Each
 * move first reloads, from its remote source, the group that holds the target question, then lets
 * the base logic move there. The questions, the statement count and the responses are all read
 * from that shared list.
 */
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Models.UserData;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Services.Users;
using DalnoDex.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalnoDex.Core.Domains.Logic
{
    public class PreviewLogicBase : LegacyExaminationLogicBase
    {
        private readonly GroupStatementList _groupStatementList;

        public PreviewLogicBase(Setting setting, UserData userData, IEnvironmentService environmentService, GroupStatementList groupStatementList, IUserService userService) : base(setting, userData, environmentService, userService)
        {
            _groupStatementList = groupStatementList;

            // Explanation questions add nothing, and every other question adds its count of main
            // statements. For example, questions with 3 and 4 statements plus one explanation give
            // 7. This is set before Initialize runs.
            MaxStatementCount = _groupStatementList.Questions.Sum(question => question.IsExplanation ? 0 : question.MainStatements.Count);

            Initialize();
        }

        public override List<Question> Questions
        {
            get { return _groupStatementList.Questions; }
        }

        public override void Next()
        {
            if (!IsNextable) return;

            Move(CurrentQuestionIndex + 1);
        }

        public override void Back()
        {
            if (!IsBackable) return;

            Move(CurrentQuestionIndex - 1);
        }

        public override bool IsNextable
        {
            get { return CurrentQuestionIndex < Questions.Count - 1; }
        }

        public override void Move(int index)
        {
            // Stays -1 unless a group contains Questions[index]; if several groups do, the last
            // match wins.
            int moveToForQuestionGroupStatement = -1;
            foreach (var groupStatement in _groupStatementList)
            {
                if (groupStatement.Questions.Contains(Questions[index]))
                {
                    moveToForQuestionGroupStatement = _groupStatementList.IndexOf(groupStatement);
                }
            }

            // The group is cast to RemoteGroupStatement and its update is waited on synchronously,
            // so the caller blocks until the reload ends; the result then replaces the old group
            // at the same position.
            var moveTask = Task.Run(((RemoteGroupStatement)_groupStatementList[moveToForQuestionGroupStatement]).UpdateAsync);
            moveTask.Wait();
            _groupStatementList[moveToForQuestionGroupStatement] = moveTask.Result;

            ResponseFactory.CreateResponses(UserData, Questions);
            NotifyPropertyChanged(nameof(Questions));
            Logger.Info("Realtime Load=Complete");

            base.Move(index);
        }

        public override void ShowSuspendConfirm()
        {
            Suspend();
        }
    }
}
