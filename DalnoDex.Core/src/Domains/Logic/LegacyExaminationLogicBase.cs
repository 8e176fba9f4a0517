/*
 * Runs one examination session. It keeps the question list and reads and writes the position,
 * remaining time, state and counters through one shared UserData object, raising PropertyChanged
 * for the values a view binds to. Initialize sets the remaining time and either shows the start
 * screen or calls Start, which saves, raises StartEvent and shows the first or the resumed page.
 * Page moves go through MoveNextQuestion, Back and Move, which save UserData and set
 * CurrentQuestionIndex; that setter runs AfterSetCurrentQuestionIndex to start or advance the
 * timer and re-enable answering. Dialogs set by Next, the finish path and suspend confirmation are
 * resolved by OkDialog and CancelDialog, and Finish closes the session once, under its own lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using DalnoDex.Core.Domains.Dialog;
using DalnoDex.Core.Domains.Timer;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Models.UserData;
using DalnoDex.Core.Models.UserResponse;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Services.Users;
using DalnoDex.Core.Utils;

namespace DalnoDex.Core.Domains.Logic
{
    /// <summary>
    /// Base logic meant to be derived from: the constructor is protected and navigation, progress,
    /// button and timer members are virtual, so subclasses change behaviour by overriding them.
    /// </summary>
    public class LegacyExaminationLogicBase : IExaminationLogic, INotifyPropertyChanged
    {
		/// <summary>
		/// All three delegate types receive the session's UserData, so handlers can read the
		/// position and responses right after a start or a move.
		/// </summary>
		public delegate void MoveBackQuestionDelegate(UserData userData);
        public delegate void MoveNextQuestionDelegate(UserData userData);
        public delegate void StartDelegate(UserData userData);

        /// <summary>
        /// プロパティ変更イベント
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// プロパティ変更イベント発行
        /// </summary>
        /// <param name="propertyName">プロパティ名、入力省略時は、プロパティ値Setのプロパティ名</param>
        protected void NotifyPropertyChanged([CallerMemberName]string propertyName = "")
        {
            // With no subscribers the null-conditional call does nothing.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Raised on every tick of the interval save timer, about every TickInterval (5 seconds),
        /// not on the exam timer's per-second tick.
        /// </summary>
        public event EventHandler TickEvent;
        /// <summary>
        /// Read by the constructor when it builds the DispatcherTimer, so changing it later has no
        /// effect on that timer.
        /// </summary>
        private TimeSpan TickInterval = TimeSpan.FromSeconds(5);
        /// <summary>
        /// MoveNextQuestion locks this object and Finish locks lockObject. Finish can be reached
        /// from inside MoveNextQuestion, and then the same thread holds both locks.
        /// </summary>
        protected readonly object CurrentQuestionLockObject = new object();
        protected object lockObject = new object();

        /// <summary>
        /// Most state properties pass straight through to this object, so each SaveUserData call
        /// stores the position, remaining time, state and counters together.
        /// </summary>
        protected readonly UserData UserData;

        /// <summary>
        /// These members hand out UserData's own collections, so edits made through them go into
        /// what SaveUserData writes.
        /// </summary>
        public Dictionary<string, byte[]> InkDataMap => UserData.InkDataMap;
        public Dictionary<string, byte[]> TextPathDataMap => UserData.TextPathDataMap;
        public string ExamMemoData
        {
            get => UserData.ExamMemoData;
            set => UserData.ExamMemoData = value;
        }
        public List<TextHighlightInfo> TextHighlightInfos => UserData.TextHighlightInfos;

        // 戻る・進むを連続して表示しないために
        protected Stopwatch PreviousMoveNextQuestionTimer = new Stopwatch();

        public IUserService UserService { get; private set; }
        public IEnvironmentService EnvironmentService { get; private set; }

        /// <summary>
        /// ダイアログ
        /// </summary>
        private ExaminationDialogType _dialog;
        /// <summary>
        /// Setting the same value does nothing: no log and no notification. CurrentQuestion is also
        /// notified because it returns null while the Suspend dialog is shown.
        /// </summary>
        public ExaminationDialogType Dialog
        {
            get => _dialog;
            set
            {
                if (_dialog == value)
                {
                    return;
                }
                Logger.Info("Dialog="+_dialog.ToString()+"->"+value.ToString());
                _dialog = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(CurrentQuestion));
            }
        }

        /// <summary>
        /// ダイアログを閉じるボタン（O.K.）が押されたとき
        /// </summary>
        public void OkDialog()
        {
            // The dialog type is read and then cleared before acting on it, so the dialog is
            // closed whatever follows. Types not listed, such as RequireAnswer, only close the
            // dialog.
            var currentDialog = Dialog;
            Dialog = ExaminationDialogType.NoDialog;
            switch (currentDialog)
            {
                // With the no-answer warning, O.K. keeps the user on the page to answer.
                case ExaminationDialogType.NoAnswer:
                    // 何もしない
                    break;
                case ExaminationDialogType.MoveNextFinish:
                    Finish(FinishType.MoveNext);
                    break;
                // The demo finish dialog ends the session the same way as the finish dialog
                // reached by moving past the last page.
                case ExaminationDialogType.DemoFinish:
                    Finish(FinishType.MoveNext);
                    break;
                // The Finish dialog comes from ShowFinishConfirm, so it is recorded as a shortcut
                // finish rather than a MoveNext finish.
                case ExaminationDialogType.Finish:
                    Finish(FinishType.ShortCut);
                    break;
                case ExaminationDialogType.Suspend:
                    Suspend();
                    break;
            }
        }

        /// <summary>
        /// ダイアログを閉じるボタン（ｷｬﾝｾﾙ）が押されたとき
        /// </summary>
        public void CancelDialog()
        {
            // The same read-then-clear order as OkDialog; dialog types not listed here only close.
            var currentDialog = Dialog;
            Dialog = ExaminationDialogType.NoDialog;
            switch (currentDialog)
            {
                case ExaminationDialogType.NoAnswer:
                    // Cancel on the no-answer warning means "continue without answering", but only
                    // while more than 2 seconds remain. For example, with RemainTime 2 the user
                    // stays on the page. MoveNextQuestion can still refuse the move through its
                    // ButtonDisableTime check.
                    if (RemainTime > 2)
                    {
                        MoveNextQuestion();
                    }
                    break;
                case ExaminationDialogType.Suspend:
                    // Resumes the timers that ShowSuspendConfirm paused and restores page timing.
                    RestartFromSuspend();
                    break;
                case ExaminationDialogType.MoveNextFinish:
                    // 最終ページに留まるため、解答入力と計時を再開する
                    // (Pause first so a timer left running is not started twice.)
                    SetChangeableToCurrentQuestion(true);
                    Pause();
                    ReStart();
                    break;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <remarks>試験回答がUserDataに保存される前提になっている</remarks>
        protected LegacyExaminationLogicBase(
            Setting setting,
            UserData userData,
            IEnvironmentService environmentService,
            IUserService userService,
            ExaminationListItem examinationListItem = null)
        {
            // Questions starts empty here; CurrentQuestion returns null until the list holds the
            // current index.
            this.Setting = setting;
            UserData = userData;
            Questions = new List<Question>();
            // A new session starts at index -1, so the first MoveNextQuestion lands on index 0. A
            // resumed session keeps the saved page index and sets _firstTimeResume, so the first
            // AfterSetCurrentQuestionIndex skips Timer.Next once.
            if (!userData.IsResume)
            {
                CurrentQuestionIndex = -1;
            }
            else
            {
                // 起動時に１回だけ計時を再開する
                _firstTimeResume = true;
            }
            this.EnvironmentService = environmentService;
            this.UserService = userService;
            ExaminationListItem = examinationListItem;

            // The timer is created stopped. StartTimer, ReStart and RestartFromSuspend start it;
            // Pause and Finish stop it. DispatcherTimer ticks on the dispatcher of the thread that
            // built it.
            this._intervalSaveTimer = new DispatcherTimer()
            {
                Interval = TickInterval
            };
            this._intervalSaveTimer.Tick += (sender, args) => {
                this.TickEvent?.Invoke(this, args);
            };
        }

        private readonly DispatcherTimer _intervalSaveTimer;


        /// <summary>
        /// 試験開始
        /// </summary>
        public virtual void Start()
        {
            // UserData is saved before StartEvent fires and before the state changes.
            UserService.SaveUserData(UserData);

            DoStartEvent();
            // Leaving "Startup" lets CurrentQuestion return a page, and the CurrentState setter
            // refreshes every dependent binding.
            CurrentState = "Examination";

            // 問題を移動した際の待ち時間タイマーを消す
            if (PreviousMoveNextQuestionTimer.IsRunning)
            {
                // Once the stopwatch is stopped, MoveNextQuestion's throttle, which needs
                // IsRunning, cannot reject the first page move.
                PreviousMoveNextQuestionTimer.Stop();
            }
            // A new session has index -1, so this shows index 0.
            if (!UserData.IsResume)
            {
                // 1問目を表示する
                MoveNextQuestion();
            }
            else
            {
                // A resumed session that never reached a page still starts from the first
                // question.
                if (CurrentQuestionIndex == -1)
                {
                    // 1問目を表示する
                    MoveNextQuestion();
                }
                else
                {
                    // The index is not assigned here, so its setter does not run.
                    // AfterSetCurrentQuestionIndex is called directly to start the timer with the
                    // saved remaining time and to re-enable answering.
                    AfterSetCurrentQuestionIndex();
                }
            }
        }

        /// <summary>
        /// Protected so derived logic can raise StartEvent from its own start path.
        /// </summary>
        protected void DoStartEvent()
        {
            StartEvent?.Invoke(UserData);
        }
        public event StartDelegate StartEvent;

        /// <summary>
        /// 試験終了
        /// </summary>
        public void Stop()
        {

        }

        /// <summary>
        /// 「次の問題へ」リクエスト時の処理
        /// </summary>
        public virtual void Next()
        {
            // CurrentQuestion is null at startup, after finish, on error, during suspend or when
            // out of range, and in each case Next is ignored.
            if (CurrentQuestion == null)
            {
                return;
            }
            // A fully answered page moves on at once. Otherwise a dialog is shown: RequireAnswer
            // for pages that must be answered, NoAnswer for the rest.
            if (CurrentQuestion.IsAnsweredForAll)
            {
                // 現在の問題が未回答問題なしの問題
                // すぐに次の問題または終了処理へ
                MoveNextQuestion();
                return;
            }
            // 現在の問題が未回答がある
            if (CurrentQuestion.IsRequreAnswer)
            {
                // 必須解答問題である
                Dialog = ExaminationDialogType.RequireAnswer;
            }
            else
            {
                // 必須解答問題でない
                Dialog = ExaminationDialogType.NoAnswer;
            }
        }

        public event MoveBackQuestionDelegate MoveBackQuestionEvent;
        public event MoveNextQuestionDelegate MoveNextQuestionEvent;

        /// <summary>
        /// 問題リスト
        /// </summary>
        private List<Question> _questions;
        public virtual List<Question> Questions
        {
            // Only Questions itself is notified on assignment.
            get => _questions;
            set
            {
                _questions = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// 現在状態
        /// </summary>
        public string CurrentState
        {
            // Kept in UserData, so the saved state survives a restart. The values used here are
            // "Startup", "Examination" and "Finish".
            get =>  UserData.CurrentState;
            set
            {
                // Most of the listed properties read CurrentQuestion, which depends on the state,
                // so a change refreshes all of them.
                if (UserData.CurrentState == value)
                {
                    return;
                }
                UserData.CurrentState = value;
                Logger.Info("CurrentState="+value);
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(CurrentQuestion));
                NotifyPropertyChanged(nameof(CurrentQuestionIndex));
                NotifyPropertyChanged(nameof(Title));
                NotifyPropertyChanged(nameof(SubTitle));
                NotifyPropertyChanged(nameof(Marked));
                NotifyPropertyChanged(nameof(IsNextable));
                NotifyPropertyChanged(nameof(IsBackable));
                NotifyPropertyChanged(nameof(VisibilityNextButton));
                NotifyPropertyChanged(nameof(DoneStatementCount));
                NotifyPropertyChanged(nameof(VisibilityRemainTimeText));
                NotifyPropertyChanged(nameof(MaxProgress));
                NotifyPropertyChanged(nameof(CurrentProgress));
                NotifyPropertyChanged(nameof(IsShowQuestionProgressBar));
            }
        }

        /// <summary>
        /// タイトル
        /// </summary>
        public string Title => CurrentQuestion?.QuestionName ?? Setting.Exam.Name;
        /// <summary>
        /// サブタイトル
        /// </summary>
        public virtual string SubTitle
        {
            get
            {
                if (CurrentQuestion == null)
                {
                    return "";
                }
                // The index is zero-based, so index 2 of 10 questions shows "(3/10)".
                return string.Format("({0}/{1})", CurrentQuestionIndex+1, Questions.Count);
            }
        }

        public Setting Setting { get; }


        /// <summary>
        /// 試験が終了したとき
        /// </summary>
        public event EventHandler Finished;

        public event EventHandler Suspended;

        /// <summary>
        /// 問題が移動したとき
        /// </summary>
        public event EventHandler Moved;

        /// <summary>
        /// 現在の問題
        /// </summary>
        public Question CurrentQuestion
        {
            get
            {
                // Checks run in order: startup, finished, error, suspend dialog, then range. A
                // null result is how the rest of the class knows no page is shown.
                if (CurrentState == "Startup")
                {
                    return null;
                }
                if (CurrentState == "Finish")
                {
                    return null;
                }
                // エラー発生中は表示しない
                if (HasError)
                {
                    return null;
                }
                if (Dialog == ExaminationDialogType.Suspend)
                {
                    return null;
                }
				// Also covers index -1 before the first page and an index past the end.
				if (0 > CurrentQuestionIndex || CurrentQuestionIndex >= Questions.Count)
				{
					return null;
				}
				return Questions[CurrentQuestionIndex];
            }
        }

        /// <summary>
        /// 残り時間（秒）
        /// </summary>
        public int RemainTime
        {
            get
            {
                // Mirrors UserData.RemainTime. During timing, UpdateDisplayRemainTime sets it from
                // the timer.
                return UserData.RemainTime;
            }
            set
            {
                // 解答状況を残り時間付きで記録しておくことで、
                // 中断から再開したときに残り時間を復帰できる
                UserData.RemainTime = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(TimeString));
                NotifyPropertyChanged(nameof(IsFinishable));
                NotifyPropertyChanged(nameof(VisibilityRemainTimeText));
            }
        }

        /// <summary>
        /// 残り時間文字列
        /// </summary>
        public virtual string TimeString
        {
            get
            {
                // Splits remaining and elapsed seconds into minutes and seconds. Example:
                // TotalLimitTime 600 and RemainTime 125 give <RM>=2 and <RS>=05; elapsed 475 gives
                // <EM>=7 and <ES>=55.
                var remainSecond  = RemainTime % 60;
                var remain = (RemainTime - remainSecond) / 60;
                var elapsedSeconds  = TotalLimitTime - RemainTime;
                var elapsedSecond = elapsedSeconds % 60;
                var elapsed  = (elapsedSeconds - elapsedSecond) / 60;
                return Setting.Text.label.time
                    .Replace("<RM>", remain.ToString())
                    .Replace("<RS>", remainSecond.ToString("D2"))
                    .Replace("<EM>", elapsed.ToString())
                    .Replace("<ES>", elapsedSecond.ToString("D2"))
                    ;
            }
        }

        /// <summary>
        /// 残り時間（文字列表示）の表示状態
        /// </summary>
        public Visibility VisibilityRemainTimeText
        {
            get
            {
                // When a forced exam time is set, the timer text stays hidden on the start screen.
                if (ExaminationListItem?.ForceTimeUrl != null)
                {
                    if (CurrentState == "Startup")
                    {
                        // 開始ボタン表示中は表示してはならないため
                        return Visibility.Hidden;
                    }
                }
                // In page-limited mode the text shows only for a page with a positive Time. Total
                // and rest modes always show it, and any other mode, such as MODE_3_NONE, hides
                // it.
                if (Setting.Exam.TimerMode == TimerMode.MODE_2_PAGE_LIMITED
                    && CurrentQuestion != null
                    && CurrentQuestion.Time > 0
                )
                {
                    return Visibility.Visible;
                }
                if (Setting.Exam.TimerMode == TimerMode.MODE_1_TOTAL)
                {
                    return Visibility.Visible;
                }
                if (Setting.Exam.TimerMode == TimerMode.MODE_9_REST)
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// 現在のページ番号
        /// </summary>
        public int CurrentQuestionIndex
        {
            get
            {
                // Stored as UserData.CurrentPageIndex, so a saved session reopens on the same
                // page.
                return UserData.CurrentPageIndex;
            }
            set
            {
                // There is no range check; a value outside Questions simply makes CurrentQuestion
                // null.
                Logger.Info("CurrentQuestionIndex="+value.ToString());
                UserData.CurrentPageIndex = value;
                NotifyPropertyChanged(nameof(CurrentQuestion));
                NotifyPropertyChanged(nameof(CurrentQuestionIndex));
                NotifyPropertyChanged(nameof(Title));
                NotifyPropertyChanged(nameof(SubTitle));
                NotifyPropertyChanged(nameof(Marked));
                NotifyPropertyChanged(nameof(IsNextable));
                NotifyPropertyChanged(nameof(IsBackable));
                NotifyPropertyChanged(nameof(VisibilityNextButton));
                NotifyPropertyChanged(nameof(DoneStatementCount));
                NotifyPropertyChanged(nameof(VisibilityRemainTimeText));
                NotifyPropertyChanged(nameof(NextButtonContent));
                NotifyPropertyChanged(nameof(MaxProgress));
                NotifyPropertyChanged(nameof(CurrentProgress));
                NotifyPropertyChanged(nameof(IsShowQuestionProgressBar));
                // Runs on every assignment, including the -1 that Move sets after a failed save.
                AfterSetCurrentQuestionIndex();
            }
        }
        /// <summary>
        /// 現在の主肢番号
        /// </summary>
        public int CurrentMainStatementIndex
        {
            get
            {
                return UserData.CurrentMainStatementIndex;
            }
            set
            {
                // Logs the old and new values, then notifies the binding and raises
                // MovedMainStatement.
                Logger.Info($"CurrentMainStatementIndex: {UserData.CurrentMainStatementIndex} => {value}");
                UserData.CurrentMainStatementIndex = value;
                NotifyPropertyChanged(nameof(CurrentMainStatementIndex));
                MovedMainStatement?.Invoke(this, EventArgs.Empty);
            }

        }
        /// <summary>
        /// 現在のページから次のページボタンでページ移動可能かどうか
        /// </summary>
        public virtual bool IsNextable
        {
            get
            {
                // Always true in the base class. PageExpire reads it to choose between moving to
                // the next page and a timeout finish.
                return true;
            }
        }

        private bool _isAnswerable = true;
        /// <summary>
        /// 現在のページで解答を現時点で入力できるかどうか
        /// </summary>
        public virtual bool IsAnswerable
        {
            // Every assignment logs and notifies, even when the value is unchanged.
            set
            {
                // 解答入力可否
                _isAnswerable = value;
                Logger.Info("Logic.IsAnswerable="+_isAnswerable.ToString());
                NotifyPropertyChanged(nameof(IsAnswerable));
            }
            get
            {
                return _isAnswerable;
            }
        }
        /// <summary>
        /// 試験が終了できるかどうか
        /// </summary>
        public virtual bool IsFinishable
        {
            get
            {
                // Finishing is blocked until more than LowerTimeLimit seconds have been used.
                // Example: limit 600 and LowerTimeLimit 300. RemainTime 300 means 300 s used, so
                // the result is false; RemainTime 299 means 301 s used, so the result is true.
                if (Setting.Exam.LowerTimeLimit > 0)
                {
                    // 最小解説時間が設定されている
                    var usedTime = TotalLimitTime - RemainTime;
                    if (usedTime <= Setting.Exam.LowerTimeLimit)
                    {
                        // 最小解説時間を超過していない
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// 現在のページで解答表示した主記述の数
        /// </summary>
        public int AnswerableMainStatementCount
        {
            get
            {
                if (CurrentQuestion == null) return 0;
                // Counts only main statements that have at least one answer; these are the only
                // ones main-statement navigation steps through.
                return CurrentQuestion.MainStatements.FindAll(x => x.Answers.Count > 0).Count;
            }
        }

        // <summary>
        /// 現在のページから主記述の次の主記述ボタンで移動可能かどうか
        /// </summary>
        public bool IsNextableMainStatement
        {
            get
            {
                // With 3 answerable statements, indices 0 and 1 can move forward and index 2
                // cannot.
                return CurrentMainStatementIndex + 1 < AnswerableMainStatementCount;
            }
        }
        // <summary>
        /// 現在のページから主記述の前の主記述ボタンで移動可能かどうか
        /// </summary>
        public bool IsBackableMainStatement
        {
            get
            {
                // Only index 0 blocks moving back.
                return CurrentMainStatementIndex - 1 >= 0;
            }
        }

        /// <summary>
        /// 次のページボタンの表示有無
        /// </summary>
        public Visibility VisibilityNextButton
        {
            get
            {
                // Hidden whenever no page is shown.
                if (CurrentQuestion == null)
                {
                    return Visibility.Hidden;
                }
                else if (CurrentQuestion.IsExplanation)
                {
                    // Explanation pages use their own setting, and any value other than Visible
                    // becomes Hidden.
                    if (Setting.Display.VisibleExplanationNextButton != Visibility.Visible)
                    {
                        return Visibility.Hidden;
                    }
                    else
                    {
                        return Visibility.Visible;
                    }
                }
                // Question pages pass the configured visibility through unchanged.
                return Setting.Display.VisilityNextButton;
            }
        }
        /// <summary>
        /// 前のページボタンの表示有無
        /// </summary>
        public Visibility VisibilityBackButton => Setting.Display.VisilityBackButton;
        /// <summary>
        /// 開始ボタンの表示有無
        /// </summary>
        public virtual Visibility VisibilityStartButton
        {
            get
            {
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// 現在のページ数バーを表示するか
        /// </summary>
        public bool IsShowQuestionProgressBar
        {
            get
            {
                // The bar is shown only for a question page that is not an explanation.
                if (CurrentQuestion == null)
                {
                    return false;
                }
                else if (CurrentQuestion.IsExplanation)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 現在のページから前のページボタンでページ移動可能かどうか
        /// </summary>
        public virtual bool IsBackable
        {
            get
            {
                // Back is blocked on the start screen and on index 0.
                if (CurrentState == "Startup")
                {
                    return false;
                }
                if ((CurrentQuestionIndex - 1) < 0)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 再開であるかどうか
        /// </summary>
        public bool IsResume => UserData.IsResume;

        /// <summary>
        /// 再開時の最初の解説の表示制御を行うかどうか
        /// </summary>
        public virtual bool ShowFirstComment => true;

        /// <summary>
        /// 現在のページの問題がチェックされているかどうか
        /// </summary>
        public virtual bool Marked
        {
            get
            {
                // While on the start screen or with no page, the getter returns false and the
                // setter is ignored. Otherwise the flag lives in the page's QuestionUserResponse.
                if (CurrentState == "Startup")
                {
                    return false;
                }
                if (CurrentQuestion == null)
                {
                    return false;
                }
                return CurrentQuestion.QuestionUserResponse.Marked;
            }
            set
            {
                if(CurrentState == "Startup")
                {
                    return;
                }
                if (CurrentQuestion == null)
                {
                    return;
                }
                CurrentQuestion.QuestionUserResponse.Marked = value;
                NotifyPropertyChanged(nameof(Marked));
            }
        }

        /// <summary>
        /// 解説を除く問題に含まれる主記述の総数
        /// </summary>
        public int MaxStatementCount
        {
            get
            {
                // These counters pass straight through to UserData and raise no notification of
                // their own. DoneStatementCount is notified by the CurrentState and
                // CurrentQuestionIndex setters.
                return UserData.MaxStatementCount;
            }
            set
            {
                UserData.MaxStatementCount = value;
            }
        }
        /// <summary>
        /// 解説を除く主記述ごとに解答した延べ数
        /// </summary>
        public int DoneStatementCount
        {
            get
            {
                return UserData.DoneStatementCount;
            }
            set
            {
                UserData.DoneStatementCount = value;
            }
        }
        /// <summary>
        /// 解説を除く解答可能な総数
        /// </summary>
        public int MaxResponsesCount
        {
            get
            {
                return UserData.MaxResponsesCount;
            }
            set
            {
                UserData.MaxResponsesCount = value;
            }
        }
        public ExaminationListItem ExaminationListItem { get; }

        /// <summary>
        /// 制限時間（秒）
        /// ※　強制試験の場合は、試験IndexJSONファイルのExamTimeの値を使用する
        /// </summary>
        public int TotalLimitTime => ExaminationListItem?.ForceExamTime ?? Setting.Exam.TotalLimitTime;


        /// <summary>
        /// 試験から退出する
        /// </summary>
        public event EventHandler SuspendConfirmed;

        /// <summary>
        /// 主記述を移動した
        /// </summary>
        public event EventHandler MovedMainStatement;




        /// <summary>
        /// エラーが発生しているかどうか＝画面を操作停止中にする
        /// </summary>
        private bool _hasError;
        /// <summary>
        /// While set, CurrentQuestion returns null, so the page is hidden and Next, Marked and
        /// similar members do nothing. It is set after a failed save and by Suspend.
        /// </summary>
        protected bool HasError
        {
            get
            {
                return _hasError;
            }
            set
            {
                _hasError = value;
                NotifyPropertyChanged(nameof(CurrentQuestion));
            }
        }

		/// <summary>
		/// 「開始」ボタンをクリックした後、最初の1回だけ計時再開する
		/// </summary>
		private bool _firstTimeResume = false;

		/// <summary>
		/// Returns the statement's group id; derived logic can override it to search by something
		/// else.
		/// </summary>
		public virtual string GetSearchWord(MainStatement statement)
        {
            return statement.GroupStatementId;
        }

        /// <summary>
        /// 試験を初期化する
        /// </summary>
        public void Initialize()
        {
            // 残り時間
            RemainTime = UserData.IsResume ? UserData.RemainTime : this.TotalLimitTime;
            // 開始画面表示
            if (Setting.Exam.IsStartupShowable || UserData.IsResume)
            {
                // A resumed session always waits on the start screen, so timing restarts only when
                // Start is called.
                CurrentState = "Startup";
            }
            else
            {
                // Without a start screen the exam begins immediately.
                Start();
            }
        }

        /// <summary>
        /// 次の問題へ遷移
        /// </summary>
        /// <param name="forceOnAutoNext">解答入力されていなくとも次の問題へ強制遷移する（選択肢をクリックしたときは呼び出さない）</param>
        public void MoveNextQuestion(bool forceOnAutoNext=false)
        {
            // Serialises page moves, so a timer expiry and a button press cannot move the page at
            // the same time.
            lock (CurrentQuestionLockObject)
            {
                Logger.Info("MoveNextQuestion()");

                // With auto-next on, an unanswered page is not left unless the caller forces it,
                // as PageExpire does with true.
                if (CurrentQuestion != null && !CurrentQuestion.IsAnsweredForAll && Setting.Exam.IsAutoNext && !forceOnAutoNext)
                {
                    Logger.Info(
                        "[警告] 選択後自動ページ遷移を抑制（全解答条件により）"
                    );
                    return;
                }


                // Throttles repeated moves. Example: with ButtonDisableTime 500, a call 200 ms
                // after the last accepted move is rejected. The stopwatch restarts on every
                // accepted move.
                if (PreviousMoveNextQuestionTimer.IsRunning && PreviousMoveNextQuestionTimer.ElapsedMilliseconds < Setting.Exam.ButtonDisableTime)
                {
                    //戻る・進むを連続して表示しないために
                    Logger.Info("Reject MoveNextQuestion, for Previous + Disable > Now");
                    Logger.Info(
                        $"Now - Previous = {PreviousMoveNextQuestionTimer.ElapsedMilliseconds} ms < {Setting.Exam.ButtonDisableTime} ms (ButtonDisableTime)"
                    );
                    return;
                }

                // ダイアログを閉じる
                Dialog = ExaminationDialogType.NoDialog;

                // 解答入力を禁じる
                IsAnswerable = false;

                // 現在の問題の解答入力を禁じる
                SetChangeableToCurrentQuestion(false);

                // 戻る・進むを連続して表示しないために
                PreviousMoveNextQuestionTimer.Restart();

                // 現在表示している問題に対する解答状態を更新する
                UpdateResponsesOfCurrentQuestion();

                // A failed save pauses both timers and sets HasError to hide the page, then
                // rethrows. The index has not changed yet at this point.
                try
                {
                    // 解答状態を保存する
                    UserService.SaveUserData(UserData);
                }
                catch(Exception)
                {
                    // データ書き込みエラー回避対応
                    Pause();
                    HasError = true;
                    throw;
                }

                // ガイドライン対応ログ：表示回数
                if(CurrentQuestion != null && !CurrentQuestion.IsExplanation)
                {
                    // Adds the page's main statement count each time a question page is left
                    // forward, so revisits count again.
                    DoneStatementCount += CurrentQuestion.MainStatements.Count;
                }
                Logger.Info("DoneStatementCount="+DoneStatementCount.ToString());

                // 解答状態を記録した上で次の問題を表示する
                if((CurrentQuestionIndex + 1) >= Questions.Count)
                {
                    // Past the last page, the finish path runs instead of changing the index.
                    MoveNextGroupStatement();
                }
                else
                {
                    // The increment goes through the setter, which runs
                    // AfterSetCurrentQuestionIndex for the new page.
                    CurrentQuestionIndex++;
                }
                // The second save stores the new index. MoveNextQuestionEvent fires only after
                // that save succeeds.
                try
                {
                    // 解答状態を保存する
                    UserService.SaveUserData(UserData);
                    MoveNextQuestionEvent?.Invoke(UserData);
                }
                catch(Exception)
                {
                    // データ書き込みエラー回避対応
                    Pause();
                    HasError = true;
                    throw;
                }
            }
        }

        /// <summary>
        /// CurrentQuestionIndex がセットされた後に呼ばれる処理
        /// </summary>
        private void AfterSetCurrentQuestionIndex()
        {
            // Runs after every index change and once from Start on resume.
            Logger.Info("AfterSetCurrentQuestionIndex()");
            // The timer is created only on the first question page that is not an explanation, and
            // only once, so explanation pages before it are not timed.
            if (CurrentQuestion != null && !CurrentQuestion.IsExplanation)
            {
                // 残り時間更新と同期同期させるため現在の問題が解説以外の場合に開始
                StartTimer();
            }
            // Timer.Next restarts page timing with the page's Time. It is skipped once after a
            // resume, because StartTimer has just started from the saved remaining time.
            if (Timer != null && CurrentQuestion != null)
            {
                if (_firstTimeResume == false)
                {
                    // 残り時間更新と解答時間計測を再開する
                    Timer.Next(CurrentQuestion.Time);
                }
            }
            // 解答時間計測を再開済み
            //       もしくはそもそも最初から停止状態（例：開始ボタン待ち）から進めた、ことになるので、後始末
            _firstTimeResume = false;
            // Copies the timer's remaining time into RemainTime, which refreshes TimeString and
            // IsFinishable.
            UpdateDisplayRemainTime();

            // 新しいページに遷移したので、回答入力を許可する
            if (CurrentQuestion != null)
            {
                // Marks the page and each of its main statements as attended.
                CurrentQuestion.QuestionUserResponse.Attend = true;
                CurrentQuestion.MainStatements.ForEach((mainStatement) =>
                {
                    mainStatement.MainStatementUserResponse.Attend = true;
                });
            }
            // Undoes the SetChangeableToCurrentQuestion(false) done by MoveNextQuestion before
            // leaving the previous page.
            SetChangeableToCurrentQuestion(true);
        }

        /// <summary>
        /// 現在の問題の解答入力を許可もしくは禁止する
        /// </summary>
        /// <param name="value">Trueのとき、解答入力を許可する。Falseのとき、解答入力を禁止する。</param>
        private void SetChangeableToCurrentQuestion(bool value)
        {
            // Does nothing with no page shown.
            if (CurrentQuestion == null)
            {
                return;
            }
            Logger.Info(
                $"CurrentQuestion: SetChangeable={value}"
            );
            foreach (var mainStatementUserResponse in CurrentQuestion.QuestionUserResponse.MainStatementUserResponses)
            {
                foreach (var userResponse in mainStatementUserResponse.UserResponses)
                {
                    // Only responses deriving from UserResponseBase have Changeable; other
                    // response types are left as they are.
                    if (userResponse is UserResponseBase u
                    )
                    {
                        u.Changeable = value;
                    }
                }
            }
        }


        /// <summary>
        /// 'Next' 後の試験終了時の処理
        /// </summary>
        protected virtual void MoveNextGroupStatement()
        {
            // Both timers pause while the finish confirmation is shown, so the remaining time does
            // not run down during the dialog; cancelling it restarts them.
            if (Setting.Finish.Notification)
            {
                // 確認ポップアップを表示
                Pause();
                Dialog = ExaminationDialogType.MoveNextFinish;
            }
            else
            {
                // With notifications off, the session finishes right away as a MoveNext finish.
                Finish(FinishType.MoveNext);
            }
        }

        /// <summary>
        /// 表示中のページの解答状態で UserData を更新する
        /// </summary>
        public virtual void UpdateResponsesOfCurrentQuestion()
        {
            Logger.Info("UpdateResponsesOfCurrentQuestion()");
            // There is nothing to record with no page or on an explanation page.
            if (CurrentQuestion == null)
            {
                return;
            }
            if (CurrentQuestion.IsExplanation)
            {
                return;
            }

            foreach (var mainStatementUserResponse in CurrentQuestion.QuestionUserResponse.MainStatementUserResponses)
            {
                foreach (var userResponse in mainStatementUserResponse.UserResponses)
                {
                    // Matches on the exact runtime type name, so only SoundUserResponse itself,
                    // not a subclass, gets Sound set to true.
                    if (userResponse.GetType().Name == "SoundUserResponse"
                    )
                    {
                        ((SoundUserResponse)userResponse).Sound = true;
                    }
                }
            }
        }

        /// <summary>
        /// 計時を一時停止する
        /// </summary>
        public void Pause()
        {
            // Timer is null until the first timed page; the interval save timer is stopped in
            // either case.
            Timer?.Pause();
            _intervalSaveTimer.Stop();
        }
        /// <summary>
        /// 計時を再開する
        /// </summary>
        public void ReStart()
        {
            // Pairs with Pause and restarts both timers.
            Timer?.ReStart();
            _intervalSaveTimer.Start();
        }

        /// <summary>
        /// 試験を中断する
        /// </summary>
        protected virtual void Suspend()
        {
            Logger.Info(nameof(Suspend));
            // Setting HasError hides the page through CurrentQuestion before Suspended is raised.
            HasError = true;
            Suspended?.Invoke(this, EventArgs.Empty);
        }

        //---- 試験、概要試験共通

        /// <summary>
        /// 次の問題に移動するボタン名称、トップページのときと対解説モードのときとで文言を変える
        /// </summary>
        public virtual string NextButtonContent => Setting.Text.button.move_next;
        /// <summary>
        /// 問題数
        /// </summary>
        public virtual int MaxProgress => Questions.Count - 1;
        /// <summary>
        /// 現在の問題番号
        /// </summary>
        public virtual int CurrentProgress => CurrentQuestionIndex;
        /// <summary>
        /// プレビュー学習かどうか
        /// </summary>
        public virtual bool IsPreview => false;
        /// <summary>
        /// 解答を印刷する
        /// </summary>
        public virtual bool IsPrintAnswer => false;

        /// <summary>
        /// 前の問題に戻る
        /// </summary>
        public virtual void Back()
        {
            // Unlike MoveNextQuestion, Back has no throttle and no auto-next check, and it does
            // not call UpdateResponsesOfCurrentQuestion.
            if (!(IsBackable))
            {
                return;
            }
            // The setter runs first, so the index has already changed when the save below runs or
            // fails.
            CurrentQuestionIndex--;
            try
            {
                // 解答状態を保存する
                UserService.SaveUserData(UserData);
                MoveBackQuestionEvent?.Invoke(UserData);
            }
            catch(Exception)
            {
                // データ書き込みエラー回避対応
                Pause();
                HasError = true;
                throw;
            }
        }

        /// <summary>
        /// 指定の問題に移動する
        /// </summary>
        public virtual void Move(int index)
        {
            // UserDataへ解答状態を反映しておく必要がある
            UpdateResponsesOfCurrentQuestion();
            
            // 解答状態を保存する
            try
            {
                // Here the save happens before the index changes.
                UserService.SaveUserData(UserData);
            }
            catch(Exception)
            {
                // データ書き込みエラー回避対応
                Pause();
                // After a failed save the index becomes -1, so no page is shown, and the exception
                // is rethrown.
                CurrentQuestionIndex = -1;
                throw;
            }

            // No range check: an unknown index leaves CurrentQuestion null. Moved fires after the
            // setter has set up the new page.
            CurrentQuestionIndex = index;
            Moved?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// 指定の問題に移動する
        /// </summary>
        public void Move(Question question)
        {
            // IndexOf returns -1 for a question not in the list, which leads Move to show no page.
            Move(Questions.IndexOf(question));
        }

        /// <summary>
        /// 終了確認画面に移る
        /// </summary>
        public void ShowFinishConfirm()
        {
            // Unlike ShowSuspendConfirm, this does not pause the timers.
            Dialog = ExaminationDialogType.Finish;
        }

        /// <summary>
        /// 中断確認画面に移る
        /// </summary>
        public virtual void ShowSuspendConfirm()
        {
            Logger.Info("ShowSuspendConfirm");
            // Timers are paused before the dialog so time spent deciding is not counted. The
            // Suspend dialog also makes CurrentQuestion null.
            Pause();
            Dialog = ExaminationDialogType.Suspend;
            SuspendConfirmed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// 中断から戻った時間に合わせて、残り時間と解答時間を再開する
        /// </summary>
        private void RestartFromSuspend()
        {
            // With the page-limited timer, the page's elapsed time is cleared so the suspension is
            // not charged to the answer time.
            if(Timer is PageLimitedExaminationTimer)
            {
                // 中断時間を解答時間から差し引く
                CurrentQuestion.QuestionUserResponse.ClearElapsedTime();
            }
            // Restarts page timing unless the one-time resume skip is still pending.
            if (Timer != null && CurrentQuestion != null && !_firstTimeResume)
            {
                // 残り時間更新と解答時間計測を再開する
                Timer.Next(CurrentQuestion.Time);
            }
            UpdateDisplayRemainTime();
            // The display is refreshed before both timers restart.
            Timer?.ReStart();
            _intervalSaveTimer.Start();
        }

        /// <summary>
        /// 画面に表示する残り時間を更新する
        /// </summary>
        private void UpdateDisplayRemainTime()
        {
            if (Timer != null)
            {
                // The timer is the source of remaining time; RemainTime is only its displayed
                // copy.
                RemainTime = Timer.DisplayRemainTime;
            }
        }

        /// <summary>
        /// Null until StartTimer first runs, and created only once per session.
        /// </summary>
        protected IExaminationTimer Timer = null;
        /// <summary>
        /// 出題時間の計測を開始する
        /// </summary>
        protected virtual void StartTimer()
        {
            // Returning early keeps the event handlers from being attached twice.
            if (Timer != null)
            {
                return;
            }
            // タイマー開始
            Timer = ExaminationTimerFactory.Create(Setting.Exam.TimerMode);
            // The exam timer drives the display and per-page elapsed time through OnTick, and ends
            // the session on total expiry.
            Timer.Tick += (object sender, EventArgs e) => {
                OnTick();
            };
            Timer.TotalExpire += (object sender, EventArgs e) => {
                TotalExpire();
            };
            Timer.PageExpire += (object sender, EventArgs e) => {
                // When a page's time runs out, the move is forced past the auto-next check. If
                // moving forward is not allowed, the session finishes as a timeout.
                if (IsNextable)
                {
                    MoveNextQuestion(true);
                }
                else
                {
                    Finish(FinishType.Timeout);
                }
            };

            // A new session stamps StartDateTime and starts from the full limit; a resumed one
            // starts from the saved remaining seconds.
            if (!UserData.IsResume)
            {
                UserData.StartDateTime = DateTime.Now;
                Timer.Start(TotalLimitTime);
            }
            else
            {
                Timer.Start(UserData.RemainTime);
            }
            // The interval save timer starts together with the exam timer.
            _intervalSaveTimer.Start();
        }

        /// <summary>
        /// 試験一覧から見える試験残り時間 RemainTime　を計測する時間が終了した
        /// </summary>
        protected virtual void TotalExpire()
        {
            // Logs the limits and the formatted time before ending as a timeout.
            Logger.Info($"TotalExpire(), TotalLimitTime:{TotalLimitTime}, RemainTime:{RemainTime}, TimeString:{TimeString}");
            Finish(FinishType.Timeout);
        }


        /// <summary>
        /// 1秒毎の呼び出し
        /// </summary>
        private void OnTick()
        {
            // 残り時間更新
            UpdateDisplayRemainTime();
            // Elapsed time is added to whichever page is shown; with no page nothing is counted.
            CurrentQuestion?.QuestionUserResponse.IncrementElapsedTime();
        }


        /// <summary>
        /// 確認画面でOKされたときの終了処理
        /// </summary>
        /// <param name="finishType">中断、または終了操作の種別</param>
        public virtual void Finish(FinishType finishType)
        {
            lock (lockObject)
            {
                // Only the first Finish takes effect. For example, a total expiry and an O.K. on
                // the finish dialog cannot both record an end.
                if (CurrentState == "Finish")
                {
                    Logger.Info("Finish: Blocked for CurrentState==Finish, FinishType="+finishType);
                    return;
                }
                Logger.Info("FinishType="+finishType.ToString());
                UserData.EndDateTime = DateTime.Now;
                UserData.FinishType = finishType;
                // The responses move into TotalQuestionResponses and are replaced by an empty list
                // before the final save.
                UserData.TotalQuestionResponses = UserData.QuestionResponses;
                UserData.QuestionResponses = new List<QuestionUserResponse>();

                // 現在のページに戻ったときに、直前の動作がわからないようにする
                CurrentState = "Finish";

                // 成績ログ
                UserService.SaveUserData(UserData);

                // 計時を中止する
                Timer?.Stop();
                // Both timers stop after the save, so no tick runs after the session is recorded
                // as finished.
                _intervalSaveTimer.Stop();

                // Finished is raised inside the lock, after the final save and after timing has
                // stopped.
                DoFinished();
            }
        }
        protected void DoFinished()
        {
            Finished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// 音声制御が完了したとき
        /// </summary>
        public virtual void AudioControlCompleted()
        {
            // Nothing happens when no page is shown.
            if (CurrentQuestion == null)
            {
                // なにもしない
            }
            else if (CurrentQuestion.IsExplanation)
            {
                // On an explanation page, the end of audio moves to the next page only when the
                // explanation audio-control setting is on.
                if (Setting.Exam.IsExplanationAudioControl) // 解説画面で音声を制御する
                {
                    // 次の問題へ
                    Logger.Info("Next() for explanation page audio control end.");
                    MoveNextQuestion();
                }
            }
            else
            {
                // 解説以外
                if (Setting.Exam.TimerMode == TimerMode.MODE_3_NONE)
                {
                    // 次の問題へ
                    Logger.Info("Next() for mode=3 audio control end.");
                    MoveNextQuestion();
                }
            }
        }
    
        /// <summary>
        /// ページが初期化された
        /// </summary>
        public virtual void PageCompleted()
        {

        }

        /// <summary>
        /// サウンド記述中にユーザサウンドを流す場合のパスを返す
        /// </summary>
        /// <param name="statementId"></param>
        public string GetUserSoundPath(string statementId)
        {
            // Builds the path from the user, login and machine identifiers held in UserData.
            return EnvironmentService.GetUserSoundPath(UserData.UserId, UserData.LoginId, UserData.MacAddress, statementId);
        }

        /// <summary>
        /// 解説ページがときに対解説モードのときに、学習者が設問時に直接録音した音声を含んだインデックスをユーザ専用エリアに登録する。
        /// </summary>
        /// <param name="path"></param>
        public void AddIndexUserSoundPath(string path)
        {
            // Registers the recording under the "sounds" index of the user's area.
            UserService.AddUserIndex(path, "sounds", null);
        }

        /// <summary>
        /// 主記述を次に移動する
        /// </summary>
        public void MoveNextMainStatement(bool isMoveNextQuestion = true)
        {
            // With 3 answerable statements the index steps 0 → 1 → 2. At 2, Next is called if
            // allowed and the index resets to 0.
            if (IsNextableMainStatement)
            {
                CurrentMainStatementIndex += 1;
            }
            else
            {
                if (isMoveNextQuestion && IsNextable)
                {
                    Next();

                    // Reset even when Next only opened a dialog and the page did not change.
                    CurrentMainStatementIndex = 0;
                }
            }
        }
        /// <summary>
        /// 主記述を前に移動する
        /// </summary>
        public void MoveBackMainStatement(bool isMoveBackQuestion = true)
        {
            if (IsBackableMainStatement)
            {
                CurrentMainStatementIndex -= 1;
            }
            else
            {
                if (isMoveBackQuestion && IsBackable)
                {
                    Back();
                    // After Back, the index moves to the last answerable statement of the page now
                    // shown. For example, 2 answerable statements give index 1, and none give -1.
                    CurrentMainStatementIndex = CurrentQuestion.MainStatements.ToArray().Count(x => x.Answers.Count > 0) - 1;
                }
            }
        }

        /// <summary>
        /// argument をもとに自動選択処理
        /// </summary>
        /// <param name="groupStatementId"></param>
        /// <returns></returns>
        public virtual bool MoveGroupStatement(string groupStatementId)
        {
            // Always false in the base class, so no group statement is selected.
            return false;
        }
        /// <summary>
        /// OnLoadページで呼び出す
        /// </summary>
        public virtual void ShowStartButton()
        {
        }

    }
}
