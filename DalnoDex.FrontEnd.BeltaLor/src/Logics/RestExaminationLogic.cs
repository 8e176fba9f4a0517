/*
 * Exam logic in which time can run past zero: expiry only turns the remaining-time display red
 * instead of finishing, and the clock string then shows a minus sign. Finishing is also held back
 * until every answer with choices has a response. The finishable state is announced again each
 * time the current question's responses are updated.
 */
using DalnoDex.Core.Domains.Timer;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Index;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Models.UserData;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Services.Users;
using System;
using System.Collections.Generic;

namespace DalnoDex.FrontEnd.BeltaLor.Logics
{
    public class RestExaminationLogic : BeltaLorExaminationLogic
    {
        #region Constructor

        public RestExaminationLogic(Setting setting, UserData userData, IEnvironmentService environmentService, List<Question> questions, IUserService userService, int statementCount, DataSkillIndex dataIndex = null,
            ExaminationListItem examinationListItem = null)
            : base(setting, userData, environmentService, questions, userService, statementCount, dataIndex, examinationListItem)
        {
        }

        #endregion Constructor

        #region Private

        /// <summary>
        /// Answers whose choice list is empty are skipped; any other unanswered answer makes this
        /// false, and an empty question list gives true.
        /// </summary>
        private bool IsAnsweredAll
        {
            get
            {
                foreach (var question in Questions)
                {
                    foreach (var mainStatemnet in question.MainStatements)
                    {
                        foreach (var answer in mainStatemnet.Answers)
                        {
                            if((answer as ChoicesAnswer)?.Choices.Count == 0)
                            {
                                continue;
                            }

                            if (!answer.Response.IsAnswered)
                            {
                                return false;
                            }
                        }
                    }
                }

                return true;
            }
        }

        #endregion Private

        protected override void StartTimer()
        {
            // Sets the rest timer mode on the shared setting before the base call starts the
            // timer.
            Setting.Exam.TimerMode = TimerMode.MODE_9_REST;
            base.StartTimer();
        }

        public override string TimeString
        {
            get
            {
                var m1MinusFlag = "";
                var remain = RemainTime;

                // Example: a RemainTime of -75 gives remain 75, which is 1 minute 15 seconds,
                // shown as -1 and 15.
                if (remain < 0)
                {
                    // The positive value is kept in a local copy, so reading this getter
                    // does not change state after the time runs out.
                    remain = Math.Abs(remain);
                    m1MinusFlag = "-";
                }

                var rs = remain % 60;
                var rm = (remain - rs) / 60;
                // Elapsed time uses the signed RemainTime, so with a limit of 600 and -75 left it
                // is 675 seconds, shown as 11 and 15.
                var elapseS = TotalLimitTime - RemainTime;
                var es = elapseS % 60;
                var em = (elapseS - es) / 60;
                return Setting.Text.label.time.Replace("<RM>", m1MinusFlag + rm.ToString()).Replace("<RS>", rs.ToString("D2")).Replace("<EM>", em.ToString()).Replace("<ES>", es.ToString("D2"));
            }
        }

        public override bool IsFinishable => base.IsFinishable && IsAnsweredAll;

        public override void UpdateResponsesOfCurrentQuestion()
        {
            base.UpdateResponsesOfCurrentQuestion();
            NotifyPropertyChanged("IsFinishable");
        }

        protected override void TotalExpire()
        {
            // Does not finish; the exam keeps running with a negative remaining time.
            Setting.Color.SetRemainTimeForeground("Red");
        }
    }
}
