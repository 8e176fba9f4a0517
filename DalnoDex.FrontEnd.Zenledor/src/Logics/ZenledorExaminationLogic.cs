/*
 * Moves through an exam one question at a time on top of LegacyExaminationLogicBase. Next and Back
 * step CurrentQuestionIndex through Move, and at the last question Next goes to the finish path
 * instead. Finishing opens a MoveNextFinish dialog when Setting.Finish.Notification is on, and
 * otherwise calls Finish directly. Move pauses the timer whenever the page changes, and only
 * PageCompleted restarts it.
 */
using DalnoDex.Core.Domains.Dialog;
using DalnoDex.Core.Domains.Logic;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Models.UserData;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Services.Users;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DalnoDex.FrontEnd.Zenledor.Logics
{
    internal class ZenledorExaminationLogic : LegacyExaminationLogicBase
    {
        /// <summary>
        /// 初期化
        /// </summary>
        public ZenledorExaminationLogic(Setting setting, UserData userData, IEnvironmentService environmentService, List<Question> questions, IUserService userService, ExaminationListItem examinationListItem)
            : base(setting, userData, environmentService, userService, examinationListItem)
        {
            Questions = questions;

            // Explanation questions add nothing to the count. For example, questions with 3 and 2
            // main statements plus one explanation give 5.
            MaxStatementCount = questions.Sum(question => question.IsExplanation == false ? question.MainStatements.Count : 0);

            // Called last, so Questions and MaxStatementCount are already set.
            Initialize();
        }

        public override string SubTitle
        {
            get
            {
                // An index of -1 means no question is current, so the subtitle is empty. Otherwise
                // the number is 1-based: index 0 shows 大問1.
                if (CurrentQuestionIndex == -1)
                {
                    return "";
                }

                return "大問" + (CurrentQuestionIndex + 1);
            }
        }


        /// <summary>
        /// 次へ
        /// </summary>
        public override void Next()
        {
            // On the last page Next finishes the exam (its label reads finish_exam).
            if (IsNextable == false)
            {
                MoveNextGroupStatement();
                return;
            }

            Move(CurrentQuestionIndex + 1);
        }

        /// <summary>
        /// 前へ
        /// </summary>
        public override void Back()
        {
            if (IsBackable == false)
            {
                return;
            }

            Move(CurrentQuestionIndex - 1);
        }

        /// <summary>
        /// 次へ可能か
        /// </summary>
        public override bool IsNextable
        {
            // With an empty list, Count - 1 is -1, so even index -1 is not nextable.
            get
            {
                // 最後の問題じゃなかったら
                return CurrentQuestionIndex < (Questions.Count - 1);
            }
        }

        /// <summary>
        /// 次の問題へ
        /// </summary>
        protected override void MoveNextGroupStatement()
        {
            if (Setting.Finish.Notification)
            {
                // Both branches open the same dialog. Only when the back button is hidden is the
                // timer paused first.
                if (Setting.Display.VisilityBackButton == Visibility.Visible)
                {
                    Dialog = ExaminationDialogType.MoveNextFinish;
                }
                else
                {
                    
                    // Paused before the finish dialog so no time runs while it is open.
                    if (Timer != null)
                    {
                        Timer.Pause();
                    }
                    Dialog = ExaminationDialogType.MoveNextFinish;                   
                }

            }
            else
            {
                Finish(FinishType.MoveNext);
            }
        }



        /// <summary>
        /// 次の問題ボタン
        /// </summary>
        public override string NextButtonContent
        {
            // Uses the same last-question test as IsNextable, so the finish label shows exactly
            // when Next will finish.
            get
            {
                // 最後の問題だったら
                if (CurrentQuestionIndex >= (Questions.Count - 1))
                {
                    return Setting.Text.button.finish_exam;
                }
                else
                {
                    return Setting.Text.button.move_next;
                }
            }
        }

        public override void Move(int index)
        {
            // The old index is read before base.Move changes it and is compared with the requested
            // index. Moving to the page already shown leaves the timer running.
            var prePageIndex= CurrentQuestionIndex;
            base.Move(index);
            
            if (prePageIndex != index)
            {
                Timer.Pause();
            }
        }

        public override void PageCompleted()
        {
            // Resumes the timer that Move paused.
            Timer.ReStart();            
        }
    }
}
