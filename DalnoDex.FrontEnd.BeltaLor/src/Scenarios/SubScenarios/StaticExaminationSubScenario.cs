/*
 * Downloads every file an examination item needs and then runs its parts one after another.
 * StartAsync uses a single download client to fetch the index, the setting file and each part's
 * statement groups, keeping a progress view up to date. It then passes each part to StartPartFix
 * in PartList order and stops early when a part returns Abend. StartPartFix prepares responses
 * from the saved user data, picks a logic class by ExamLogicType and wires its events to saving
 * and reservation notifications. It shows the exam view and awaits a TaskCompletionSource that
 * only those events complete. The temp folder and the PDF cache are cleared before and after each
 * part.
 */
using System;
using System.Windows;
using DalnoDex.Common.Controls;
using DalnoDex.Common.Scenarios;
using DalnoDex.Common.Utils;
using DalnoDex.Common.ViewModels;
using DalnoDex.Core.Clients;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Index;
using DalnoDex.Core.Models.Login;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Services.Examination;
using DalnoDex.Core.Services.Users;
using DalnoDex.Core.Utils;
using DalnoDex.FrontEnd.BeltaLor.Logics;
using DalnoDex.FrontEnd.BeltaLor.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using LegacyMachine = DalnoDex.Core.Models.Machine;

namespace DalnoDex.FrontEnd.BeltaLor.Scenarios.SubScenarios
{
    /// <summary>
    /// Drives one examination item from download through all its parts, switching CurrentContent
    /// between progress views and the exam view.
    /// </summary>
    internal class StaticExaminationSubScenario : ServerClientableScenarioBase
    {
        public StaticExaminationSubScenario(ViewModelScenarioBase scenario) : base(scenario)
        {
        }

        /// <summary>
        /// Returns the user aggregate service created for this run and the setting of the last part
        /// that was started, which is null only when PartList is empty.
        /// </summary>
        public async Task<(UserAggregateService userService, Setting? lastSetting)> StartAsync(LegacyMachine machine, User user,
            MenuResponse? menuResponse, ExaminationListItem examinationItem,
            IReservationNotificationService? reservationNotificationService, LoginResponse? loginResponse)
        {
            var userService = LoadUserAggregateService(user, machine.CommonKey, examinationItem, machine.MacAddress);
            Logger.UserService = userService;

            // Both lists are filled in PartList order, so index i in each matches PartList[i] in
            // the run loop below.
            var questionsList = new List<List<Question>>();
            var settingList = new List<Setting>();
            var statementsCount = 0;

            // データロード開始
            var progressViewModel = new ProgressViewModel(false);
            CurrentContent = progressViewModel;

            var cbtDownload = RemoteClient.Reservations(examinationItem).CbtDownload(machine.CommonKey, menuResponse.CommonKey);
            // One progress step per part for its setting plus one per statement group; e.g. parts
            // with 3 and 2 groups give 2 + 3 + 2 = 7, and each explanation group adds one more
            // later.
            progressViewModel.Maximum.Value = examinationItem.PartList.Sum(p => 1 + p.GroupStatementId.Count);

            // An explicit "data-index" entry in FileUrls overrides the client's default location.
            DataIndex dataIndex = examinationItem.FileUrls != null && examinationItem.FileUrls.ContainsKey("data-index") ? await cbtDownload.DataIndexAsync(examinationItem.FileUrls["data-index"]) : await cbtDownload.DataIndexAsync();
            // The setting key is ExtSettingFile when set, else "data-setting"; a FileUrls entry
            // for that key wins over both the default and the ext download.
            var settingFilename = examinationItem.ExtSettingFile ?? "data-setting";
            DataSetting dataSetting;
            if (examinationItem.FileUrls != null && examinationItem.FileUrls.ContainsKey(settingFilename))
            {
                dataSetting = await cbtDownload.DataSettingAsync(examinationItem.FileUrls[settingFilename]);
            }
            else
            {
                dataSetting = examinationItem.ExtSettingFile == null ? await cbtDownload.DataSettingAsync() : await cbtDownload.ExtDataSettingAsync(examinationItem.ExtSettingFile);
            }

            foreach (var partItem in examinationItem.PartList)
            {
                // セッティングファイルのロード開始
                progressViewModel.Message.Value = Properties.Resources.LoadingView_Message_LoadingSetting;
                // The part's setting is taken from the shared setting file, with the variant
                // chosen by the text_ja resource value.
                var skillDataSetting = dataSetting[partItem.Part];
                var setting = skillDataSetting.GetSetting(Properties.Resources.text_ja);
                var explainId = skillDataSetting.ExplainId;
                settingList.Add(setting);
                // セッティングファイルのロード完了
                progressViewModel.Progress.Value += 1;

                // ステートメントのロード開始
                var groupStatementIds = new List<string>();
                // An ExplainId group is queued first, so its questions come before the part's own;
                // Maximum grows by one to cover the extra download.
                if (explainId != null)
                {
                    groupStatementIds.Add(explainId);
                    progressViewModel.Maximum.Value += 1;
                }
                groupStatementIds.AddRange(partItem.GroupStatementId);
                var questionList = new List<Question>();
                foreach (var (groupStatementId, i) in groupStatementIds.Select((x, i) => (x, i)))
                {
                    // Integer percent over this part's groups; e.g. the 2nd of 3 groups shows 66
                    // %.
                    progressViewModel.Message.Value = String.Format(Properties.Resources.LoadingView_Message_LoadingGroupStatementProgress, ((i + 1) * 100 / groupStatementIds.Count) + " %", string.Empty);
                    // groupStatementId_?.csvのダウンロード
                    // 失敗した場合はエラー表示を行い、再度読み込む
                    // 繋がらない場合の処理　永遠に同じリクエストをリトライする仕様
                    DataParted? dataParted = null;
                    int count = 0;
                    // After each failure count goes up; the first and second failures wait
                    // 2*(count+1) seconds (4 s, then 6 s), and the third shows an OK/Cancel
                    // communication error and resets count, so the cycle starts again without
                    // waiting. The loop is left by break only after a download returns.
                    while (true)
                    {
                        try
                        {
                            dataParted = examinationItem.FileUrls != null && examinationItem.FileUrls.ContainsKey(groupStatementId) ? await cbtDownload.DataPartedAsync(examinationItem.FileUrls[groupStatementId], groupStatementId) : await cbtDownload.DataPartedAsync(groupStatementId);
                            break;
                        }
                        catch (Exception ex)
                        {
                            // リトライ中にコミュニケーションエラーを表示
                            count++;
                            Logger.Info($"download failed groupStatementId={groupStatementId} count={count} error={ex}");
                            if (count > 2)
                            {
                                CommunicationError(null, null, MessageBoxButton.OKCancel);
                                count = 0;//カウンターリセットコミュニケーションエラーが短時間に何度も出ないようにする
                            }
                            // 2秒×カウントごとに再度接続をリトライする
                            else await Task.Delay(2 * (count + 1) * 1000);
                        }
                    }

                    // dataParted is assigned here, because the loop above breaks only right after
                    // the download assigns it.
                    questionList.AddRange(dataParted.Questions);
                    // Counts main statements of non-explanation questions across all parts; e.g.
                    // questions with 2 and 3 main statements add 5, explanation questions add
                    // nothing.
                    statementsCount += dataParted.Questions.Where(question => !question.IsExplanation).Sum(question => question.MainStatements.Count);
                    // ステートメントのロード完了
                    progressViewModel.Progress.Value += 1;
                }
                questionsList.Add(questionList);
            }

            // examinationItemのステートメント件数を編集
            examinationItem.StatementCount = statementsCount;

            // Each part is awaited to its end before the next one begins; an Abend result ends the
            // run and the remaining parts are not started.
            var partIndex = 0;
            Setting? lastSetting = null;
            while (partIndex < examinationItem.PartList.Count)
            {
                var setting = settingList[partIndex];
                lastSetting = setting;
                var questions = questionsList[partIndex];

                // 試験開始
                var finishType = await StartPartFix(user, menuResponse, examinationItem, reservationNotificationService, userService, partIndex, setting, questions, machine, dataIndex);
                if (finishType == FinishType.Abend)
                {
                    // 離席モードへ
                    break;
                }

                partIndex++;
            }

            return (userService, lastSetting);
        }

        /// <summary>
        /// Returns the part's FinishType: at once when saved user data already marks the part
        /// finished, otherwise when the view raises FinishedEvent. ErrorEvent or a failed
        /// forced-time fetch faults the task instead, so the await throws.
        /// </summary>
        protected async Task<FinishType> StartPartFix(User user, MenuResponse? menuResponse, ExaminationListItem examinationItem,
            IReservationNotificationService? reservationNotificationService, UserAggregateService userService, int partIndex,
            Setting setting, List<Question> questions, LegacyMachine machine, DataIndex dataIndex)
        {
            Logger.Info($"StartPart Skill={examinationItem.Skill} partIndex={partIndex}");

            // Only the event handlers below complete this source; TrySet* makes sure the first
            // completion wins and later ones are ignored.
            var src = new TaskCompletionSource<FinishType>();

            var partItem = examinationItem.PartList.ElementAt(partIndex);

            // データロード開始
            var progressViewModel = new ProgressViewModel(false);
            CurrentContent = progressViewModel;

            // ユーザーデータのロード開始
            var userData = LoadUserData(user, examinationItem, userService, partIndex, partItem, machine.MacAddress);

            // Any FinishType ordered above NotFinish means the part already ended, so no UI is
            // built and that type goes straight back to StartAsync.
            if (userData.FinishType > FinishType.NotFinish)
            {
                Logger.Info("Skip Reason=userData.FinishType > 0");
                return userData.FinishType;                
            }

            // UI更新の猶予
            progressViewModel.Message.Value = Properties.Resources.LoadingView_Message_LoadingGroupStatement;
            // These short delays give the UI thread a chance to render each message before the
            // next blocking step.
            await Task.Delay(10);

            progressViewModel.Message.Value = Properties.Resources.LoadingView_Message_LoadingUserData;
            await Task.Delay(10);

            // Responses are built from the user data, then numbering is offset by
            // StatementCountOnStart and choices are shuffled, all on the same questions list the
            // logic receives.
            ResponseFactory.CreateResponses(userData, questions, false);
            Logger.Info("Response=Success");

            // 問題番号の補正
            ResponseFactory.UpdateIndex(questions, userData.StatementCountOnStart);
            Logger.Info("Adjustment=Questions");

            ResponseFactory.ChoiceShuffle(questions);
            Logger.Info("Prepare=Logic");

            // ロジック生成開始
            progressViewModel.Message.Value = Properties.Resources.LoadingView_Message_LoadingLogic;
            // UI更新の猶予
            await Task.Delay(10);

            // Qの場合はRESUME機能に関対象外へ
            if (examinationItem.Skill == "Q")
            {
                // The flag is cleared before the logic is constructed, so the logic never sees
                // resume enabled for this skill.
                userData.IsResume = false;
            }

            // 試験タイプによって切り替えてインスタンスを作成する
            BeltaLorExaminationLogic logic;
            // All branches pass the same arguments, including this part's dataIndex entry, and
            // assign to one BeltaLorExaminationLogic variable; an unknown type throws before any
            // handler is attached.
            switch (examinationItem.ExamLogicType)
            {
                // ExamLogicType.DefaultとExamLogicType.BeltaLorExaminationLogic
                case ExamLogicType.Default:
                case ExamLogicType.BeltaLorExaminationLogic:
                    logic = new BeltaLorExaminationLogic(setting, userData, EnvironmentService, questions, userService, examinationItem.StatementCount, dataIndex[partItem.Part], examinationItem);
                    break;
                case ExamLogicType.RestLogic:
                    logic = new RestExaminationLogic(setting, userData, EnvironmentService, questions, userService, examinationItem.StatementCount, dataIndex[partItem.Part], examinationItem);
                    break;
                case ExamLogicType.ShortcutStartLogic:
                    logic = new ShortcutStartExamLogic(setting, userData, EnvironmentService, questions, userService,
                        examinationItem.StatementCount, dataIndex[partItem.Part], examinationItem);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(examinationItem.ExamLogicType), "exam_logic_typeが不正");
            }

            // Held in a variable so it can be detached on finish, on error, or when the
            // forced-time fetch fails.
            EventHandler intervalSave = (object? sender, EventArgs args) =>
            {
                // インターバル保存
                Logger.Info("インターバル保存");
                userService.SaveUserData(userData);
            };

            // The forced exam time is fetched first; on a CbtException the part is aborted without
            // the waiting screen or the start notification. Otherwise the waiting dialog blocks
            // this handler until it closes, and only then is the start notification sent.
            logic.StartEvent += data =>
            {
                var remoteClient = RemoteClient.Reservations(examinationItem).CbtDownload(machine.CommonKey, menuResponse.CommonKey);
                // force_time_urlから取得を試みる
                try
                {
                    LoadForceExamTime(examinationItem, remoteClient);
                }
                catch (CbtException ex)
                {
                    logic.TickEvent -= intervalSave;
                    CurrentContent = null;
                    src.TrySetException(ex);
                    return;
                }
                // 待機画面の表示: 開始時刻による待機が必要かチェック
                CheckAndShowWaitingScreen(examinationItem, setting);
                OnStartExamination(reservationNotificationService, userService);
            };
            logic.MoveBackQuestionEvent += data =>
            {
                OnProgressExamination(reservationNotificationService, userService);
            };
            logic.MoveNextQuestionEvent += data =>
            {
                OnProgressExamination(reservationNotificationService, userService);
            };
            // インターバル保存
            logic.TickEvent += intervalSave;
            // Saves, notifies progress, then records the local suspend time in the aggregate data.
            logic.SuspendConfirmed += (object? sender, EventArgs args) =>
            {
                userService.SaveUserData(userData);
                OnProgressExamination(reservationNotificationService, userService);

                userService.UserAggregateData.SuspendedAtList.Add(DateTime.Now);
            };

            // Wスキル時はタイマーごとに追加で保存する
            if (userData.CurrentSkill == "W")
            {
                // This anonymous handler is not removed along with intervalSave, so for this skill
                // each tick saves through both handlers.
                logic.TickEvent += (object? sender, EventArgs args) =>
                {
                    userService.SaveUserData(userData);
                };
            }

            // UI更新の猶予
            await Task.Delay(10);
            Logger.Info("Prepare=ViewModel");
            progressViewModel.Message.Value = Properties.Resources.LoadingView_Message_GenerateUI;
            // UI更新の猶予
            await Task.Delay(10);
            // ビューモデル生成開始
            var viewModel = new BeltaLorExamViewModel(logic);
            // 試験終了
            viewModel.FinishedEvent += () =>
            {
                logic.TickEvent -= intervalSave;
                src.TrySetResult(userData.FinishType);
            };
            // エラー時の処理
            viewModel.ErrorEvent += () =>
            {
                logic.TickEvent -= intervalSave;
                src.TrySetException(new CbtException(CbtExceptionType.InternalError, "Cant continue examination"));
            };
            // pdfの設定を行う。
            PdfDocumentUtil.Clear();
            // PDFs are preloaded only when the mode is neither External nor NotUse.
            if (logic?.Setting?.Display?.UsePdf != UsePdfMode.External) // 外部プレビュー以外の場合、pdfをプリロードする
            {
                if (logic?.Setting?.Display?.UsePdf != UsePdfMode.NotUse)
                {
                    // PdfDocumentUtil was cleared just above, so only this part's PDFs are
                    // registered.
                    foreach (var pdfItem in logic.Setting.Pdf.PdfList)
                    {
                        PdfDocumentUtil.Setting(pdfItem.Pdf);
                    }
                }
            }
            // 一時ファイルの削除
            ClearTempFile();

            // ビューモデル生成終了

            // ロジック生成終了
            CurrentContent = viewModel;
            // データロード終了
            Logger.Info("StartExamination=Success");

            // 試験開始
            await src.Task;
            // 一時ファイルの削除
            ClearTempFile();
            // Reached only when src completed with a result; a faulted src makes the await above
            // throw out of this method.
            PdfDocumentUtil.Clear();

            // The task has already completed, so reading Result does not block.
            return src.Task.Result;
        }

        /// <summary>
        /// Recursively deletes the whole folder that GetOsTempFolder returns; any error is logged
        /// and swallowed so cleanup never interrupts the exam flow.
        /// </summary>
        private void ClearTempFile()
        {
            Logger.Info("ClearTempFile()");
            try
            {
                var tempFilePath = EnvironmentService.GetOsTempFolder();
                if (System.IO.Directory.Exists(tempFilePath))
                {
                    System.IO.Directory.Delete(tempFilePath, true);
                }

            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        /// <summary>
        /// 開始時刻チェックを実行し、待機が必要な場合は待機画面を表示する
        /// </summary>
        /// <param name="examinationItem">試験項目</param>
        /// <param name="setting">試験設定</param>
        /// <returns>待機が必要だった場合はtrue、即座に開始可能だった場合はfalse</returns>
        private bool CheckAndShowWaitingScreen(ExaminationListItem examinationItem, Setting? setting)
        {
            // Without a StartTime the exam starts at once.
            if (examinationItem.StartTime == null)
            {
                return false;
            }

            var now = DateTime.Now;
            // Local time is compared with StartTime; ShowDialog blocks until the waiting window
            // closes, so the start notification is sent only after that.
            if (now < examinationItem.StartTime.Value)
            {
                // 開始時刻前: 待機画面を表示
                Logger.Info($"待機画面へ遷移: 現在時刻={now}, 開始時刻={examinationItem.StartTime.Value}");
                var watingWindow = new StartWaitingWindow();
                watingWindow.Initialize(examinationItem.StartTime.Value, setting?.Display?.WaitingMessage);
                watingWindow.ShowDialog();
                return true;
            }
            else
            {
                // 開始時刻を過ぎている場合: スキップして即座に開始
                Logger.Info($"開始時刻を過ぎているため即座に試験開始: 現在時刻={now}, 開始時刻={examinationItem.StartTime.Value}");
                return false;
            }
        }

        /// <summary>
        /// Fetches only when no ForceExamTime is set yet and ForceTimeUrl is not empty. The call
        /// blocks the calling thread until a fetch ends without an error message or a CbtException
        /// escapes.
        /// </summary>
        private void LoadForceExamTime(ExaminationListItem examinationItem, CbtDownload cbtDownload)
        {
            if (!examinationItem.ForceExamTime.HasValue && !string.IsNullOrEmpty(examinationItem.ForceTimeUrl))
            {
                while (true)
                {
                    try
                    {
                        Logger.Info("force_time_urlによる強制試験時間の取得");
                        var result = Task.Run(async () => await cbtDownload.ForceTimeAsync(examinationItem.ForceTimeUrl)).Result;
                        if (result?.ForceExamTime != null)
                        {
                            Logger.Info("force_time_urlによる強制試験時間を適用");
                            examinationItem.ForceExamTime = result.ForceExamTime;
                        }
                        else
                        {
                            Logger.Info("force_time_urlによる強制試験時間の値なし");
                        }
                        // A non-empty ErrorMessage is shown to the user and ends the fetch with a
                        // CbtException, even when ForceExamTime was applied just above.
                        if (!string.IsNullOrEmpty(result?.ErrorMessage))
                        {
                            MessageBoxUtil.Show($"{result.ErrorMessage}", Resources.Common_Error, MessageBoxButton.OK, MessageBoxUtilStatus.Error);
                            throw new CbtException(CbtExceptionType.InternalError, result.ErrorMessage);
                        }
                    }
                    catch (CbtException)
                    {
                        // Rethrown so the general handler below does not turn a server-reported
                        // error into another retry.
                        throw;
                    }
                    catch (TaskCanceledException ex)
                    {
                        CommunicationError(ex, T("Common_CommunicationError"), MessageBoxButton.OK);
                        // リトライ
                        continue;
                    }
                    catch (HttpRequestException ex)
                    {
                        CommunicationError(ex, T("Common_CommunicationError"), MessageBoxButton.OK);
                        // リトライ
                        continue;
                    }
                    catch (Exception ex)
                    {
                        // リトライ
                        CommunicationError(ex, T("Common_CommunicationError"), MessageBoxButton.OKCancel);
                        continue;
                    }
                    // Reached only after a fetch that returned no error message.
                    break;
                }
            }
        }
    }
}
