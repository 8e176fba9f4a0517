/*
 * Declares the contract a screen binds to while an examination runs. It exposes read-only state
 * such as the current question, timer text, dialog and button visibility. It offers commands that
 * move between questions and main statements or finish the session, and events for those
 * transitions. It extends INotifyPropertyChanged and uses System.Windows Visibility, so the
 * contract depends on WPF types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using DalnoDex.Core.Domains.Dialog;
using DalnoDex.Core.Domains.Timer;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Services.Examination;
using DalnoDex.Core.Services.Users;

namespace DalnoDex.Core.Domains.Logic
{
    /// <summary>
    /// 試験試行の状態遷移を管理するロジック
    /// </summary>
    public interface IExaminationLogic : INotifyPropertyChanged
    {
        string CurrentState { get; }
        Question CurrentQuestion { get; }
        List<Question> Questions { get; }
        int CurrentQuestionIndex { get; }
        int CurrentMainStatementIndex { get; set; }
        string TimeString { get; } // mm:ss
        Setting Setting { get; }
        IUserService UserService { get; }
        /// <summary>
        /// InkDataMap and TextPathDataMap map string keys to raw byte payloads; their keys and
        /// encoding are left to the implementation.
        /// </summary>
        Dictionary<string, byte[]> InkDataMap { get; }
        Dictionary<string, byte[]> TextPathDataMap { get; }
        string ExamMemoData { get; set; }
        List<TextHighlightInfo> TextHighlightInfos { get; }
        string Title { get; }
        string SubTitle { get; }
        /// <summary>
        /// A single ExaminationDialogType value, so only one dialog kind can be reported at a time;
        /// NoDialog (0) is the zero value.
        /// </summary>
        ExaminationDialogType Dialog { get; }
        bool Marked { get; set; }
        bool IsNextable { get; }
        bool IsBackable { get; }
        bool IsAnswerable { get; }
        bool IsFinishable { get; }
        bool IsResume { get; }
        int DoneStatementCount { get; }
        int MaxStatementCount { get; }
        bool ShowFirstComment { get; }
        Visibility VisibilityNextButton { get; }
        Visibility VisibilityRemainTimeText { get; }
        IEnvironmentService EnvironmentService { get; }
        Visibility VisibilityBackButton { get; }
        Visibility VisibilityStartButton { get; }
        bool IsShowQuestionProgressBar { get; }

        void Start();
        void Stop();
        void Next();
        /// <summary>
        /// forceOnAutoNext defaults to false, so plain calls keep the default behaviour.
        /// </summary>
        void MoveNextQuestion(bool forceOnAutoNext = false);
        void OkDialog();
        void CancelDialog();
        void Back();
        void ShowSuspendConfirm();
        void ShowFinishConfirm();
        /// <summary>
        /// Takes the FinishType reason, whose range includes NotFinish (0) as well as the ending
        /// kinds.
        /// </summary>
        void Finish(FinishType finishType);

        event EventHandler Finished;
        event EventHandler Suspended;
        event EventHandler SuspendConfirmed;
        event EventHandler Moved;
        event EventHandler MovedMainStatement;

        void AudioControlCompleted();
        void PageCompleted();
        string GetUserSoundPath(string statementId);
        void AddIndexUserSoundPath(string path);
        void UpdateResponsesOfCurrentQuestion();
        void Pause();
        void ReStart();
        string NextButtonContent { get; }
        int MaxProgress { get; }
        int CurrentProgress { get; }

        bool IsPreview { get; }

        bool IsPrintAnswer { get; }
        
        void Move(int index);
        void Move(Question question);
        void MoveNextMainStatement(bool isMoveNextQuestion = true);
        void MoveBackMainStatement(bool isMoveBackQuestion = true);
        /// <summary>
        /// Reports success as a bool, unlike the other Move methods, which return nothing.
        /// </summary>
        bool MoveGroupStatement(string groupStatementId);
        void Initialize();
        string GetSearchWord(MainStatement statement);

        void ShowStartButton();
    }
}
