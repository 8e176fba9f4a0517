/*
 * Exposes an examination logic object to a WPF view as reactive properties and commands, mirroring
 * most logic properties one way and Marked both ways. The view's State string picks the visible
 * screen: Initialize sets it to "Startup", Start sets it to "Examination", and otherwise it is
 * copied from the logic's CurrentState whenever that changes. The Next, Back and index commands
 * share IsButtonEnabled. DelayButtonDisable turns it off before a move when ButtonDisableTime is
 * nonzero, and PageCompleted turns it back on after that delay. Comments open through
 * ActiveGuideContext, with contexts cached per mode and comment hash, while zoom, memo search and
 * logo state are built once in the constructor.
 */
#nullable enable
using DalnoDex.Common.Controls;
using DalnoDex.Common.Models;
using DalnoDex.Common.Utils;
using DalnoDex.Core.Domains.Dialog;
using DalnoDex.Core.Domains.Logic;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Utils;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DalnoDex.Common.ViewModels
{
    public class ExamViewModel : CommonViewModelBase
    {
        protected bool _hasError;
        private readonly IExaminationLogic _logic;
        /// <summary>
        /// Null until Initialize or the logic sets it, so both VisibilityStartup and
        /// VisibilityExamination are Collapsed before then.
        /// </summary>
        private string _state;
        /// <summary>
        /// True while a comment context sits in ActiveGuideContext. ToggleComment and the
        /// question-change subscription read it to decide whether to close the dialog.
        /// </summary>
        private bool _isShowingComment;

        public delegate void FinishedMethodDelegate();

        /// <summary>
        /// Raised by Finish, which the constructor hooks to the logic's Finished event.
        /// </summary>
        public event FinishedMethodDelegate? FinishedEvent;

        public delegate void ErrorMethodDelegate();

        /// <summary>
        /// Raised after a sound error message box is dismissed, or through HandleErrorEvent.
        /// </summary>
        public event ErrorMethodDelegate? ErrorEvent;

        public string State
        {
            get => _state;
            set
            {
                // Skipping equal values keeps PropertyChanged quiet, so the State-based Visibility
                // pipelines only re-run on a real change.
                if (_state == value)
                    return;

                _state = value;
                this.RaisePropertyChanged();
            }
        }

        public IExaminationLogic Logic => _logic;

        public IEnvironmentService EnvironmentService => _logic.EnvironmentService;

        public ReadOnlyReactiveProperty<Question> Question { get; private set; }
        public ReadOnlyReactiveProperty<List<Question>> Questions { get; private set; }
        public ReadOnlyReactiveProperty<string> Title { get; private set; }

        public ReadOnlyReactiveProperty<string> SubTitle { get; private set; }

        public ReadOnlyReactiveProperty<string> RemainTimeText { get; private set; }
        /// <summary>
        /// Two-way: writes from the view or from MarkCommand reach the logic's Marked property.
        /// </summary>
        public ReactiveProperty<bool> Marked { get; private set; }
        public ReactiveCommand StartCommand { get; private set; }
        public ReactiveCommand NextCommand { get; private set; }
        public ReactiveCommand BackCommand { get; private set; }
        public ReactiveCommand IndexCommand { get; private set; }
        public ReactiveCommand MarkCommand { get; private set; }
        public ReactiveCommand FinishCommand { get; protected set; }

        /// <summary>
        /// Doubles as the CanExecute source of NextCommand, BackCommand and IndexCommand.
        /// </summary>
        public ReactiveProperty<bool> IsButtonEnabled { get; private set; }

        public ReadOnlyReactiveProperty<Visibility> VisibilityNextButton { get; private set; }
        public ReadOnlyReactiveProperty<Visibility> VisibilityBackButton { get; private set; }
        public ReadOnlyReactiveProperty<Visibility> VisibilityRemainTimeText { get; private set; }

        public ReadOnlyReactiveProperty<Visibility> VisibilityStartup { get; private set; }
        public ReadOnlyReactiveProperty<Visibility> VisibilityStartButton { get; private set; }
        public ReadOnlyReactiveProperty<Visibility> VisibilityExamination { get; private set; }
        public ReadOnlyReactiveProperty<Visibility> VisibilityQuestionProgressBar { get; private set; }
        public ReactiveProperty<Visibility> VisibilityIndex { get; private set; }

        /// <summary>
        /// The statement index the view should focus. Next and Back reset it to 0, and ClickIndex
        /// sets it to the clicked statement.
        /// </summary>
        public ReactiveProperty<int> CurrentFocusIndex { get; private set; }
        public ReactiveProperty<string> NextButtonContent { get; private set; }

        /// <summary>
        /// Holds the display name of the logic's current dialog value. Writing to it does not write
        /// back to the logic.
        /// </summary>
        public ReactiveProperty<string?> Dialog { get; private set; }


        public ReadOnlyReactiveProperty<int> QuestionProgressCount { get; private set; }


        public ReadOnlyReactiveProperty<int> MaxQuestionCount { get; private set; }
        public ReadOnlyReactiveProperty<bool> IsResume { get; private set; }
        public ReactiveProperty<bool> IsBusy { get; }
        public ReactiveProperty<bool> IsDebug { get; set; }
        public ReactiveProperty<bool> IsDebugAndPreview { get; set; }

        // Search (memo search) state
        public ReactiveProperty<string> SearchWord { get; }
        public ReactiveCommand SearchCommand { get; }

        // Image zoom state
        public ReactiveCommand<ImageSource?> ZoomImageCommand { get; }
        public ReactiveCommand BackFromZoomCommand { get; }
        public ReactiveProperty<ImageSource?> ZoomedImage { get; }
        public ReactiveProperty<Visibility> VisibilityZoom { get; }
        public ReactiveProperty<int> ZoomSliderValue { get; }
        /// <summary>
        /// Derived from ZoomSliderValue: a slider value of 150 gives a scale of 1.5.
        /// </summary>
        public ReactiveProperty<double> ZoomScale { get; }
        /// <summary>
        /// The zoomed image width times ZoomScale, e.g. 800 × 1.5 = 1200. It is 0 when no image is
        /// zoomed.
        /// </summary>
        public ReactiveProperty<double> CanvasWidth { get; }
        public ReactiveProperty<double> CanvasHeight { get; }

        // Guide dialog state
        public ReactiveProperty<object?> ActiveGuideContext { get; }
        public ReadOnlyReactiveProperty<bool> IsShowGuideButton { get; }
        public ReactiveCommand ShowGuideCommand { get; }

        // ExamMemo dialog state
        public ReadOnlyReactiveProperty<bool> IsShowExamMemoButton { get; }
        public ReactiveProperty<bool> IsShowExamMemoDialog { get; }
        public ReactiveCommand ShowExamMemoCommand { get; }

        // Comment dialog state
        public ReactiveProperty<bool> HasComment { get; }
        public ReactiveCommand CommentCommand { get; }

        // Logo / title alignment state
        public ReactiveProperty<ImageSource?> Logo { get; }
        public ReactiveProperty<double> LogoWidth { get; }
        public ReactiveProperty<System.Windows.HorizontalAlignment> TitleHorizontalAlignment { get; }

        /// <summary>
        /// Builds every reactive member from the logic, and raises FinishedEvent when the logic
        /// finishes.
        /// </summary>
        public ExamViewModel(IExaminationLogic logic) : base(logic.Setting, logic.UserService)
        {
            _logic = logic;

            Question = logic.ObserveProperty(x => x.CurrentQuestion).ToReadOnlyReactiveProperty();
            Questions = logic.ObserveProperty(x => x.Questions).ToReadOnlyReactiveProperty();
            Title = logic.ObserveProperty(x => x.Title).ToReadOnlyReactiveProperty();
            SubTitle = logic.ObserveProperty(x => x.SubTitle).ToReadOnlyReactiveProperty();
            RemainTimeText = logic.ObserveProperty(x => x.TimeString).ToReadOnlyReactiveProperty();
            // Synchronized rather than read-only, so MarkCommand's toggle is pushed into the
            // logic.
            Marked = logic.ToReactivePropertyAsSynchronized(x => x.Marked);
            IsResume = logic.ObserveProperty(x => x.IsResume).ToReadOnlyReactiveProperty();
            NextButtonContent = logic.ObserveProperty(x => x.NextButtonContent).ToReactiveProperty();
            // The logic's dialog value is shown through its DisplayName rather than passed as is.
            Dialog = logic.ObserveProperty(x => x.Dialog).Select(x => x.DisplayName()).ToReactiveProperty();
            QuestionProgressCount = logic.ObserveProperty(x => x.CurrentProgress).ToReadOnlyReactiveProperty();
            MaxQuestionCount = logic.ObserveProperty(x => x.MaxProgress).ToReadOnlyReactiveProperty();

            VisibilityNextButton = logic.ObserveProperty(x => x.VisibilityNextButton).ToReadOnlyReactiveProperty();
            VisibilityBackButton = logic.ObserveProperty(x => x.VisibilityBackButton).ToReadOnlyReactiveProperty();
            VisibilityRemainTimeText = logic.ObserveProperty(x => x.VisibilityRemainTimeText).ToReadOnlyReactiveProperty();
            VisibilityStartButton = logic.ObserveProperty(x => x.VisibilityStartButton).ToReadOnlyReactiveProperty();
            // The logic's flag is turned into Visible or Collapsed for the progress bar.
            VisibilityQuestionProgressBar = logic.ObserveProperty(x => x.IsShowQuestionProgressBar)
                .Select(x => x ? Visibility.Visible : Visibility.Collapsed).ToReadOnlyReactiveProperty();
            // Exact string comparison: any State other than "Startup" or "Examination", including
            // null, collapses both screens.
            VisibilityStartup = this.ObserveProperty(x => x.State)
                .Select(x => x == "Startup" ? Visibility.Visible : Visibility.Collapsed).ToReadOnlyReactiveProperty();
            VisibilityExamination = this.ObserveProperty(x => x.State)
                .Select(x => x == "Examination" ? Visibility.Visible : Visibility.Collapsed).ToReadOnlyReactiveProperty();
            VisibilityIndex = new ReactiveProperty<Visibility>(Visibility.Collapsed);

            // The view's state follows the logic's, e.g. when Initialize starts the exam at once.
            logic.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(IExaminationLogic.CurrentState))
                    State = logic.CurrentState;
            };
            // Finish is virtual, so a subclass decides what the logic's finish does to the view.
            logic.Finished += (_, _) => Finish();

            IsButtonEnabled = new ReactiveProperty<bool>(true);
            CurrentFocusIndex = new ReactiveProperty<int>(0);
            IsBusy = new ReactiveProperty<bool>(false);
            IsDebug = new ReactiveProperty<bool>(false);
            // IsPreview is read afresh each time IsDebug emits but is not observed itself, so a
            // later change to it alone does not update this value.
            IsDebugAndPreview = IsDebug.Select(x => x && logic.IsPreview).ToReactiveProperty();

            StartCommand = new ReactiveCommand();
            StartCommand.Subscribe(_ => Start());
            // Commands built from IsButtonEnabled can execute only while it is true, which blocks
            // double moves during the disable window.
            NextCommand = IsButtonEnabled.ToReactiveCommand();
            NextCommand.Subscribe(_ => Next());
            BackCommand = IsButtonEnabled.ToReactiveCommand();
            BackCommand.Subscribe(_ => Back());
            IndexCommand = IsButtonEnabled.ToReactiveCommand();
            // The command parameter is cast to StatementItem, so any other parameter type throws
            // InvalidCastException.
            IndexCommand.Subscribe(x => ClickIndex((StatementItem)x));
            MarkCommand = new ReactiveCommand();
            MarkCommand.Subscribe(_ => Marked.Value = !Marked.Value);
            FinishCommand = new ReactiveCommand();
            FinishCommand.Subscribe(_ => FinishConfirm());

            // Memo search
            SearchWord = new ReactiveProperty<string>("");
            // UseTextMemo is read once here; a later setting change does not show or hide the memo
            // button.
            IsShowExamMemoButton = Observable.Return(Setting.Display.UseTextMemo).ToReadOnlyReactiveProperty();
            IsShowExamMemoDialog = new ReactiveProperty<bool>(false);
            ShowExamMemoCommand = IsShowExamMemoButton.ToReactiveCommand();
            ShowExamMemoCommand.Subscribe(_ => IsShowExamMemoDialog.Value = true);
            // Unlike ShowExamMemoCommand, this refreshes SearchWord from the current question
            // before opening the memo dialog.
            SearchCommand = IsShowExamMemoButton.ToReactiveCommand();
            SearchCommand.Subscribe(_ =>
            {
                UpdateSearchWord();
                IsShowExamMemoDialog.Value = true;
            });

            // Image zoom: the slider gives the scale in percent.
            ZoomedImage = new ReactiveProperty<ImageSource?>();
            VisibilityZoom = new ReactiveProperty<Visibility>(Visibility.Collapsed);
            ZoomSliderValue = new ReactiveProperty<int>(100);
            ZoomScale = ZoomSliderValue.Select(x => x / 100.0).ToReactiveProperty();
            CanvasWidth = ZoomedImage.CombineLatest(ZoomScale, (image, scale) => (image?.Width ?? 0) * scale).ToReactiveProperty();
            CanvasHeight = ZoomedImage.CombineLatest(ZoomScale, (image, scale) => (image?.Height ?? 0) * scale).ToReactiveProperty();
            ZoomImageCommand = new ReactiveCommand<ImageSource?>();
            ZoomImageCommand.Subscribe(image =>
            {
                // The slider is reset before the image is set, so each image opens at scale 1.0
                // and the canvas size is computed with that scale.
                ZoomSliderValue.Value = 100;
                // A BitmapImage is re-rendered at 96 dpi so its Width and Height in
                // device-independent units equal its pixel size; other image sources are used
                // unchanged.
                ZoomedImage.Value = image is BitmapImage bi ? Create96dpi(bi) : image;
                VisibilityZoom.Value = Visibility.Visible;
            });
            BackFromZoomCommand = new ReactiveCommand();
            BackFromZoomCommand.Subscribe(_ =>
            {
                VisibilityZoom.Value = Visibility.Collapsed;
                // Clearing the image also drops CanvasWidth and CanvasHeight to 0.
                ZoomedImage.Value = null;
            });

            // Guide and comment dialogs share ActiveGuideContext. This version's Setting holds no
            // guide content, so the guide button stays hidden.
            ActiveGuideContext = new ReactiveProperty<object?>();
            IsShowGuideButton = Observable.Return(false).ToReadOnlyReactiveProperty();
            ShowGuideCommand = IsShowGuideButton.ToReactiveCommand();
            // Recomputed for each new question, so CommentCommand is disabled for a question
            // without comments.
            HasComment = Question.Select(HasCommentOf).ToReactiveProperty();
            CommentCommand = HasComment.ToReactiveCommand();
            CommentCommand.Subscribe(_ => ToggleComment());
            // A comment belongs to its question, so it closes when the question changes.
            Question.Subscribe(_ =>
            {
                if (_isShowingComment)
                {
                    _isShowingComment = false;
                    CloseAllGuideDialogs();
                }
            });

            // Logo: base64 image from the exam setting; the title moves left beside it.
            Logo = new ReactiveProperty<ImageSource?>(LoadLogo(Setting.Exam.Logo));
            // Read once. After Create96dpi the logo's Width equals its pixel width.
            LogoWidth = new ReactiveProperty<double>(Logo.Value?.Width ?? 0);
            TitleHorizontalAlignment = new ReactiveProperty<System.Windows.HorizontalAlignment>(
                Logo.Value == null ? System.Windows.HorizontalAlignment.Center : System.Windows.HorizontalAlignment.Left);
        }

        /// <summary>
        /// Returns null for a null or empty value, which centres the title. Invalid base64 makes
        /// Convert.FromBase64String throw FormatException, which escapes the constructor.
        /// </summary>
        private static ImageSource? LoadLogo(string? logo)
        {
            if (string.IsNullOrEmpty(logo))
                return null;
            // The logo is base64 image data, as the statement images are.
            return Create96dpi(Convert.FromBase64String(logo).ToBitmapImage());
        }

        /// <summary>
        /// Multi modes check MultiComments, where a null list counts as none because a null count
        /// is not greater than 0. All other modes check Comments. For example, UseZoom with two
        /// comments gives true.
        /// </summary>
        private bool HasCommentOf(Question? question)
        {
            if (question == null || Setting.Display.UseComment == UseMode.NotUse)
                return false;
            return Setting.Display.UseComment is UseMode.UseMulti or UseMode.UseMultiModal
                ? question.MultiComments?.Count > 0
                : question.Comments.Count > 0;
        }

        /// <summary>
        /// Opens the comment of the current question in the dialog its UseComment mode names,
        /// or closes it when it is open.
        /// </summary>
        private void ToggleComment()
        {
            if (_isShowingComment)
            {
                _isShowingComment = false;
                CloseAllGuideDialogs();
                return;
            }

            var question = _logic.CurrentQuestion;
            var useMode = Setting.Display.UseComment;
            // The key is null only when there is no current question, and then nothing opens.
            var key = BuildCommentContextCacheKey(question, useMode);
            if (key == null)
                return;
            // A cached context is reused, so reopening the same comment shows the same context
            // object instead of building a new one.
            if (!_commentContextCache.TryGetValue(key, out var context))
            {
                context = CreateCommentContext(question, useMode);
                _commentContextCache[key] = context;
            }

            // The flag is set before the context is published, so the question-change handler sees
            // the dialog as open.
            _isShowingComment = true;
            ActiveGuideContext.Value = context;
        }

        /// <summary>
        /// Picks the context type from the mode. Multi modes use MultiComments, zoom modes and the
        /// default use Comments, and each modal variant swaps in its modal context class. Any mode
        /// not named here, UseModal aside, falls to a plain GuideContext.
        /// </summary>
        private object CreateCommentContext(Question question, UseMode useMode)
        {
            var title = Text.button.comment;
            switch (useMode)
            {
                case UseMode.UseMulti:
                case UseMode.UseMultiModal:
                    var guideSetting = new GuideSetting { Title = title, MultiList = question.MultiComments };
                    var multi = useMode == UseMode.UseMulti ? new GuideMultiContext() : new GuideMultiModalContext();
                    multi.GuideSetting = guideSetting;
                    multi.Title = title;
                    multi.IsForComment = true;
                    // Memo contexts are built from the logic's ink and text path maps together
                    // with the question's order, so comment memos are tied to this question.
                    multi.MemoContexts = GuideMultiContext.CreateMemoContexts(guideSetting, _logic.InkDataMap, _logic.TextPathDataMap, true, question.Order);
                    return multi;
                case UseMode.UseZoom:
                case UseMode.UseZoomModal:
                    var zoom = useMode == UseMode.UseZoom ? new GuideZoomContext() : new GuideZoomModalContext();
                    zoom.Items = question.Comments;
                    zoom.Title = title;
                    zoom.IsForComment = true;
                    zoom.MemoContext = new ZoomMemoContext
                    {
                        InkDataMap = _logic.InkDataMap,
                        TextPathDataMap = _logic.TextPathDataMap,
                        MemoLabel = MemoLabelGenerator.Generate(question.Comments, true, question.Order, 0),
                    };
                    return zoom;
                default:
                    var guide = useMode == UseMode.UseModal ? new GuideModalContext() : new GuideContext();
                    guide.Items = question.Comments;
                    guide.Title = title;
                    guide.IsForComment = true;
                    return guide;
            }
        }

        /// <summary>
        /// Copies the pixels as Pbgra32, 4 bytes each, into a new bitmap at 96 dpi. For example, a
        /// 200×100 image gives a stride of 800 and an 80,000-byte buffer.
        /// </summary>
        private static BitmapSource Create96dpi(BitmapImage bi)
        {
            var width = bi.PixelWidth;
            var height = bi.PixelHeight;
            var stride = width * 4;
            var pixels = new byte[height * stride];
            new FormatConvertedBitmap(bi, PixelFormats.Pbgra32, null, 0).CopyPixels(pixels, stride, 0);
            return BitmapSource.Create(width, height, 96, 96, PixelFormats.Pbgra32, null, pixels, stride);
        }


        /// <summary>
        /// Only the first main statement feeds the search word. With no question or no main
        /// statements, the previous SearchWord stays.
        /// </summary>
        private void UpdateSearchWord()
        {
            if (_logic.CurrentQuestion == null || _logic.CurrentQuestion.MainStatements.Count == 0)
                return;

            var firstMainStatement = _logic.CurrentQuestion.MainStatements.FirstOrDefault();
            if (firstMainStatement != null)
            {
                SearchWord.Value = _logic.GetSearchWord(firstMainStatement);
            }
        }

        private void PageInitialize()
        {
        }

        public void Initialize()
        {
            Logger.Info("Initialize");

            // State is set before the logic initialises, so a CurrentState change raised by the
            // logic can replace "Startup" at once.
            this.State = "Startup";
            // The logic decides between the start screen and an immediate start. A preview logic
            // has initialised itself already.
            if (!_logic.IsPreview)
                _logic.Initialize();
        }

        /// <summary>
        /// The index button shows or hides the question index over the page.
        /// </summary>
        public void ToggleIndex()
        {
            VisibilityIndex.Value = VisibilityIndex.Value == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        public void Start()
        {
            // The examination screen is shown before the logic starts, with buttons disabled first
            // when a disable time is set.
            this.State = "Examination";
            DelayButtonDisable(() => _logic.Start());
        }

        private readonly Dictionary<UseGuideMode, object> _guideContextCache = new Dictionary<UseGuideMode, object>();
        /// <summary>
        /// Keyed by BuildCommentContextCacheKey. Entries stay for the view model's lifetime.
        /// </summary>
        private readonly Dictionary<string, object> _commentContextCache = new Dictionary<string, object>();

        /// <summary>
        /// The key is the mode's integer value, a colon, then the comment hash for that mode. An
        /// empty hash falls back to the question order: order 12 gives the mode number followed by
        /// ":12". Two questions with equal hashes therefore share one context.
        /// </summary>
        private static string? BuildCommentContextCacheKey(Question? question, UseMode useMode)
        {
            if (question == null)
                return null;
            var hash = useMode is UseMode.UseMulti or UseMode.UseMultiModal
                ? question.MultiCommentHash
                : question.CommentHash;
            if (string.IsNullOrEmpty(hash))
                hash = question.Order.ToString();
            return $"{(int)useMode}:{hash}";
        }

        public virtual void Next()
        {
            // Focus goes back to the first statement of the page the move leads to.
            CurrentFocusIndex.Value = 0;
            DelayButtonDisable(() => _logic.Next());
        }

        public void Back()
        {
            CurrentFocusIndex.Value = 0;
            DelayButtonDisable(() => _logic.Back());
        }

        public virtual void ClickIndex(StatementItem item)
        {
            // Moves straight to the clicked question without DelayButtonDisable, then focuses the
            // clicked statement.
            Logic.Move(item.Parent.QuestionIndex);
            CurrentFocusIndex.Value = item.StatementIndex;
        }

        public void FinishConfirm()
        {
            Logger.Info("試験終了押下");
            // The calculator is stopped before the finish confirmation is shown.
            OsCalculatorManager.Current.Stop();
            _logic.ShowFinishConfirm();
        }

        public void SuspendConfirm()
        {
            _logic.ShowSuspendConfirm();
        }

        public void Answer()
        {
            // Responses are pushed into the logic first, so auto-advance moves only after the
            // answer is recorded.
            _logic.UpdateResponsesOfCurrentQuestion();

            // 自動次の設問に遷移
            if (Setting.Exam.IsAutoNext && IsButtonEnabled.Value)
            {
                // Auto-advance runs only while the buttons are enabled. It disables them, waits
                // 400 ms, then moves on. A repeated answer in that window finds them disabled and
                // does not queue a second move.
                Task.Run(async () =>
                {
                    IsButtonEnabled.Value = false;
                    await Task.Delay(400);
                    _logic.MoveNextQuestion(false);
                });
            }
        }

        public void SoundCompleted()
        {
            _logic.AudioControlCompleted();
        }

        public void SoundError()
        {
            // The logic is paused before the modal message box blocks, so nothing proceeds while
            // the user reads it.
            _logic.Pause();
            MessageBoxUtil.Show(CbtExceptionType.NotRecognizeSoundPlayDeviceOnPlaying.ErrorMessage(), "An Error", MessageBoxButton.OK, MessageBoxUtilStatus.Warning);

            ErrorEvent?.Invoke();
        }

        protected void HandleErrorEvent()
        {
            ErrorEvent?.Invoke();
        }

        public void SoundError(object sender, RoutedEventArgs args)
        {
            _logic.Pause();
            const string defaultErrorMessage = "Quitting the examination. Unknown error occurred.";

            CbtException? message = null;

            // Convert the event args to CbtException message.
            switch (args.OriginalSource)
            {
                case CbtException cbt:
                    message = cbt;
                    break;

                case AggregateException agg:
                    foreach (var innerException in agg.InnerExceptions)
                    {
                        if (innerException is CbtException cbtInner)
                            message = cbtInner;
                    }
                    break;
            }

            var errorMessage = message is null ? defaultErrorMessage : message.Message;

            MessageBoxUtil.Show(errorMessage, "An Error", MessageBoxButton.OK, MessageBoxUtilStatus.Warning);
            ErrorEvent?.Invoke();
        }

        /// <summary>
        /// Disables the buttons for ButtonDisableTime milliseconds, then enables them: 500 keeps
        /// them off for half a second. This re-enable also ends a DelayButtonDisable or
        /// auto-advance window.
        /// </summary>
        public async void PageCompleted()
        {
            _logic.PageCompleted();
            IsButtonEnabled.Value = false;
            await Task.Delay(Setting.Exam.ButtonDisableTime);
            IsButtonEnabled.Value = true;

            // メモ検索用の検索ワードを更新
            UpdateSearchWord();
        }

        public void ConfirmedFinish()
        {
            // A confirmed finish is reported to the logic as the ShortCut finish type.
            _logic.Finish(FinishType.ShortCut);
        }

        protected virtual void Finish()
        {
            FinishedEvent?.Invoke();
        }


        public virtual void OkDialog()
        {
            _logic.OkDialog();
        }

        public virtual void CancelDialog()
        {
            _logic.CancelDialog();
        }

        /// <summary>
        /// With a disable time of 0 the buttons are never turned off. Otherwise they stay off after
        /// the action until PageCompleted turns them on.
        /// </summary>
        private void DelayButtonDisable(Action action)
        {
            if (Setting.Exam.ButtonDisableTime == 0)
            {
                action();
                return;
            }

            IsButtonEnabled.Value = false;
            action();
        }

        public string GetUserSoundPath(string statementId) => _logic.GetUserSoundPath(statementId);

        public void AddIndexUserSoundPath(string soundPath)
        {
            _logic.AddIndexUserSoundPath(soundPath);
        }

        public void ToggleDebugMode()
        {
            this.IsDebug.Value = !this.IsDebug.Value;
        }

        /// <summary>
        /// Picks one choice in each choice answer of the current page by ordering the choices on
        /// random keys, checks it, then calls Answer so the responses are recorded and auto-advance
        /// can follow.
        /// </summary>
        public void RandomAnswer()
        {
            foreach (var mainStatement in this._logic.CurrentQuestion.MainStatements)
            {
                foreach (var answer in mainStatement.Answers)
                {
                    if (answer is ChoicesAnswer choicesAnswer)
                    {
                        Random random = new Random();
                        var rc = choicesAnswer.Choices.OrderBy(x => random.Next()).First();
                        rc.Response.Checked = true;
                    }
                }
            }
            Answer();
        }

        /// <summary>
        /// Two finish calls with different types are started on separate thread-pool tasks without
        /// waiting, so which reaches the logic first is not fixed.
        /// </summary>
        public void DoubleFinish()
        {
            Task.Run(() => _logic.Finish(FinishType.Double2));
            Task.Run(() => _logic.Finish(FinishType.Double));
        }

        public void ShowStartButton()
        {
            _logic.ShowStartButton();
        }

        // --- Guide dialog ---
        private void CloseAllGuideDialogs()
        {
            // Setting null closes whichever guide or comment dialog is shown, since both use
            // ActiveGuideContext.
            ActiveGuideContext.Value = null;
        }

        public void HideExamMemo()
        {
            IsShowExamMemoDialog.Value = false;
        }
    }
}
