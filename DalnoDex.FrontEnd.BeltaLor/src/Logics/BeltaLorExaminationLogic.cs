/*
 * Drives one exam part over a fixed list of questions, on top of the legacy exam base. It counts
 * statements for the subtitle and progress, shows the statement marks as one question-level Marked
 * flag, and decides what Next does when answers are missing. Questions flagged as explanations add
 * no statements to any count. The constructor hooks every statement's user response, so a mark
 * toggled on one statement raises Marked for the whole logic. Group-move and timeout both end in
 * Finish or a finish dialog, and the index lookups pass through to the optional skill index,
 * yielding null when none was given.
 */
using DalnoDex.Core.Domains.Logic;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Index;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Models.UserData;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Services.Users;
using System.Collections.Generic;
using System.Linq;
using DalnoDex.Core.Domains.Dialog;

namespace DalnoDex.FrontEnd.BeltaLor.Logics
{
    public class BeltaLorExaminationLogic : LegacyExaminationLogicBase, IRegularLogic
    {
        #region Private

        /// <summary>
        /// Statement total supplied by the caller; it is reported as MaxProgress and is kept apart
        /// from MaxStatementCount, which is counted from the questions.
        /// </summary>
        private readonly int _statementCount;

        /// <summary>
        /// 問題・肢情報（文言等はなし）
        /// 科目ごとに異なる
        /// </summary>
        private readonly DataSkillIndex _dataIndex;

        #endregion Private

        #region Constructor

        public BeltaLorExaminationLogic(Setting setting, UserData userData, IEnvironmentService environmentService, List<Question> questions, IUserService userService, int statementCount, DataSkillIndex dataIndex = null,
            ExaminationListItem examinationListItem = null)
            : base(setting, userData, environmentService, userService, examinationListItem)
        {
            _statementCount = statementCount;
            _dataIndex = dataIndex;
            Questions = questions;

            // Explanation questions count as zero; for example, questions with 3, 0 (explanation)
            // and 2 statements give 5.
            MaxStatementCount = questions.Sum(question => question.IsExplanation ? 0 : question.MainStatements.Count);

            foreach (var question in questions)
            {
                foreach (var mainStatement in question.MainStatements)
                {
                    // Passing on only the Marked change keeps bindings to the question-level
                    // Marked in step when a single statement's mark is toggled elsewhere.
                    mainStatement.MainStatementUserResponse.PropertyChanged += (sender, args) =>
                    {
                        if (args.PropertyName == "Marked")
                        {
                            NotifyPropertyChanged("Marked");
                        }
                    };
                }
            }
        }

        #endregion Constructor

        #region Private

        private static int StatementCount(IEnumerable<Question> questions) => questions.Sum(question => question.IsExplanation ? 0 : question.MainStatements.Count);

        private int TotalStatementLength => StatementCount(Questions);

        /// <summary>
        /// Counts the statements before the current question: with counts 3, explanation, 2 and
        /// index 2, Take(2) sums 3 + 0 = 3.
        /// </summary>
        private int CurrentStatementIndex => StatementCount(Questions.Take(CurrentQuestionIndex));

        #endregion Private

        #region Override PropertyChanged

        public override string SubTitle
        {
            get
            {
                if (CurrentState == "Startup" || CurrentState == "Finish")
                {
                    return null;
                }

                // In group and explanation modes the subtitle counts questions; otherwise it
                // counts statements, so the example above shows 4 of 5.
                if (Setting.Exam.MarkMode == MarkMode.STATEMENT_GROUP)
                {
                    return (Setting.Text.label.current_question_index.Replace("<C>", (CurrentQuestionIndex + 1).ToString()).Replace("<T>", Questions.Count.ToString()));
                }
                else if (Setting.Exam.MarkMode == MarkMode.EXPLANATION)
                {
                    return (Setting.Text.label.current_question_index.Replace("<C>", (CurrentQuestionIndex + 1).ToString()).Replace("<T>", Questions.Count.ToString()));
                }

                return Setting.Text.label.current_question_index.Replace("<C>", (CurrentStatementIndex + 1).ToString()).Replace("<T>", TotalStatementLength.ToString());
            }
        }

        public override bool Marked
        {
            get
            {
                if (CurrentState == "Startup")
                {
                    return false;
                }

                if (CurrentQuestion == null)
                {
                    return false;
                }

                return CurrentQuestion.MainStatements.Any(mainStatement => mainStatement.MainStatementUserResponse.Marked);
            }
            set
            {
                if (CurrentState == "Startup")
                {
                    return;
                }

                if (CurrentQuestion == null)
                {
                    return;
                }

                // Compared against the any-statement getter, so setting true while one statement
                // is already marked leaves the others unchanged.
                if (Marked == value)
                {
                    return;
                }

                // Each statement change also raises Marked through the constructor's handlers; the
                // final notify covers the question as a whole.
                CurrentQuestion.MainStatements.ForEach(mainStatment =>
                {
                    mainStatment.MainStatementUserResponse.Marked = value;
                });

                NotifyPropertyChanged("Marked");
            }
        }

        public override bool IsNextable
        {
            get
            {
                if (CurrentState == "Startup")
                {
                    return true;
                }

                // At Startup, Next is always offered; afterwards it is offered only while a later
                // question exists in the list.
                return CurrentQuestionIndex + 1 < Questions.Count;
            }
        }

        #endregion Override PropertyChanged

        #region Override Method

        public override void Next()
        {
            if (CurrentQuestion == null)
            {
                return;
            }

            // Fully answered questions advance at once; with missing answers, the NoAnswer dialog
            // is shown instead when the setting asks for it, and the question stays put.
            if (CurrentQuestion.IsAnsweredForAll)
            {
                MoveNextQuestion();
                return;
            }

            if (Setting.Exam.HasNoAnswerAlert)
            {
                Dialog = ExaminationDialogType.NoAnswer;
                return;
            }

            MoveNextQuestion();
        }

        protected override void TotalExpire()
        {
            // Running out of total time ends the part with a Timeout finish type.
            Finish(FinishType.Timeout);
        }

        protected override void MoveNextGroupStatement()
        {
            // With notification off, the part finishes straight away as MoveNext; with it on, a
            // MoveNextFinish dialog is raised in both branches.
            if (Setting.Finish.Notification)
            {
                if (Setting.Display.VisilityBackButton == System.Windows.Visibility.Hidden)
                {
                    Dialog = ExaminationDialogType.MoveNextFinish;
                }
                else
                {
                    // The timer is paused only on this dialog path; the other notification dialog
                    // leaves it running.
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

        #endregion Override Method

        #region IRegularLogic

        /// <summary>
        /// 受験状況
        /// </summary>
        public override int CurrentProgress => UserData.DoneStatementCount;

        /// <summary>
        /// 受験状況（最大）
        /// </summary>
        public override int MaxProgress => _statementCount;

        /// <summary>
        /// ファイル保存用のitem_indexの取得
        /// </summary>
        /// <param name="statementId"></param>
        /// <returns></returns>
        public ItemIndex GetItemIndexByStatementId(string statementId)
        {
            // Returns null when no skill index was passed to the constructor.
            return _dataIndex?.GetItemIndexByStatementId(statementId);
        }

        /// <summary>
        /// 問題集の検索ワードのとして使用するための問題のIDを返す
        /// </summary>
        /// <param name="statementId"></param>
        /// <returns></returns>
        public string GetGroupStatementIdByStatementId(string statementId)
        {
            return _dataIndex?.GetGroupStatementIdByStatementId(statementId);
        }
        #endregion IRegularLogic

        public override string GetSearchWord(MainStatement statement)
        {
            // The search word is the statement's group statement ID taken directly from the
            // statement, not looked up in the skill index.
            return statement.GroupStatementId;
        }
    }
}
