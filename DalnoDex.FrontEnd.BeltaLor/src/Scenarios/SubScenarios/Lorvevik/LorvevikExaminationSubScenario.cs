/*
 * Runs a single-part exam from files bundled under the Lorvevik resources. StartAsync decrypts and
 * reads the data index, the settings and the question data, builds a one-part exam list item, and
 * hands everything to StartPartFix. StartPartFix loads the user's data for that part and returns
 * early when the part is already finished. Otherwise it prepares responses, shuffles choices, then
 * builds the exam logic and view model and shows them. The returned task completes only when the
 * view model raises its finished or error event, so StartAsync returns the user service after the
 * exam has ended.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalnoDex.Common.Scenarios;
using DalnoDex.Common.ViewModels;
using DalnoDex.Core.Domains.Logic;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Index;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Repositories;
using DalnoDex.Core.Services.Examination;
using DalnoDex.Core.Services.Users;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;
using DalnoDex.FrontEnd.BeltaLor.Logics;
using DalnoDex.FrontEnd.BeltaLor.ViewModels;

namespace DalnoDex.FrontEnd.BeltaLor.Scenarios.SubScenarios.Lorvevik
{
    class LorvevikExaminationSubScenario : ServerClientableScenarioBase
    {
        #region メンバ
        public static bool IsConfirmed;
        #endregion メンバ

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="scenario">Scenario</param>
        public LorvevikExaminationSubScenario(ViewModelScenarioBase scenario)
            : base(scenario)
        {

        }

        /// <summary>
        /// NOMA試験シナリオを開始する
        /// </summary>
        /// <param name="machine">Machine</param>
        /// <param name="user">User</param>
        /// <param name="menuResponse">Menu Response</param>
        /// <returns>Task</returns>
        public async Task<UserAggregateService> StartAsync(
            Machine machine, User user, MenuResponse menuResponse
        )
        {
            var wait = new ProgressViewModel(false);
            this.CurrentContent = wait;

            var encryptedDataResponse = CoreJsonConverter.DeserializeObject<DataResponse>(
                new FileExaminationRepository(@"Resources\Lorvevik\data-index").Load()
            );

            // Each loaded response is decrypted and validated before its Data is deserialized; the
            // index and settings use the machine's common key.
            encryptedDataResponse.DecryptAndValidate(machine.CommonKey);
            var index = CoreJsonConverter.DeserializeObject<DataIndex>(encryptedDataResponse.Data);
            // The first key of the index is used as the part name and later selects both the
            // settings and the per-part skill index; an empty index makes First throw.
            string skill = index.Keys.First();
            // The item holds exactly one part, which is why StartPartFix is called with part index
            // 0.
            var examinationItem = new ExaminationListItem()
            {
                Skill = "C",
                PartList = new List<PartItem>()
                {
                    new PartItem()
                    {
                        Part = skill
                    }
                },
                TakeExamStatus = ExaminationItemStatus.NotStart
            };

            var userService = this.LoadUserAggregateService(
                user,
                machine.CommonKey,
                examinationItem,
                machine.MacAddress,
                false
            );

            var reservationNotificationService = new DemoReservationNotificationService();

            ///////////////////////
            /// Logical Examination

            var encryptedDataResponseSetting = CoreJsonConverter.DeserializeObject<DataResponse>(
                new FileExaminationRepository(@"Resources\Lorvevik\data-setting").Load()
            );

            encryptedDataResponseSetting.DecryptAndValidate(machine.CommonKey);
            var dataSettingJpn = CoreJsonConverter.DeserializeObject<DataSetting>(encryptedDataResponseSetting.Data);
            // Settings for the chosen part are built with the Japanese text resource, and the
            // finish dialog's message is then replaced for this flow.
            var setting = dataSettingJpn[skill].GetSetting(Properties.Resources.text_ja);
            setting.Text.dialog["finish"].message = "このままマイページへ移動しても\nよいですか。";

            var encryptedDataResponseParted = CoreJsonConverter.DeserializeObject<DataResponse>(
                new FileExaminationRepository(@"Resources\Lorvevik\1").Load()
            );
            // The question data is decrypted with the menu response's common key, not the
            // machine's.
            encryptedDataResponseParted.DecryptAndValidate(menuResponse.CommonKey);
            var dataParted = DataParted.Create(encryptedDataResponseParted, skill);

            await this.StartPartFix(
                user,
                menuResponse,
                examinationItem,
                reservationNotificationService,
                userService,
                0,
                setting,
                dataParted.Questions.ToList(),
                machine,
                index
            );

            return userService;
        }

        protected async Task<FinishType> StartPartFix(
            User user,
            MenuResponse menuResponse,
            ExaminationListItem examinationItem,
            IReservationNotificationService reservationNotificationService,
            UserAggregateService userService,
            int partIndex,
            Setting setting,
            List<Question> questions,
            Machine machine,
            DataIndex dataIndex
        )
        {
            Logger.Info(
               $"StartPart Skill={examinationItem.Skill} partIndex={partIndex}"
            );
            var compeletionSource = new TaskCompletionSource<FinishType>();

            // ElementAt throws if partIndex is outside the part list.
            var partItem = examinationItem.PartList.ElementAt(partIndex);

            var wait = new ProgressViewModel(false);
            this.CurrentContent = wait;
            var userData = this.LoadUserData(
                user,
                examinationItem,
                userService,
                partIndex,
                partItem,
                machine.MacAddress
            );

            // A finish type above NotFinish means this part was already closed, so the stored result is
            // returned and no logic is built.
            if (userData.FinishType > FinishType.NotFinish)
            {
                Logger.Info("Skip Reason=userData.FinishType > 0");
                return userData.FinishType;
            }

            wait.Message.Value = Properties.Resources.LoadingView_Message_LoadingGroupStatement;
            // Each short delay gives the UI thread a chance to show the updated loading message
            // before the next step runs.
            await Task.Delay(10);

            wait.Message.Value = Properties.Resources.LoadingView_Message_LoadingUserData;
            await Task.Delay(10);
            // Responses are created from the user data, indexes are renumbered from the statement
            // count at start, and choices are shuffled, all before the logic is built; the logic's
            // constructor subscribes to each statement's user response.
            ResponseFactory.CreateResponses(userData, questions);

            Logger.Info($"Response=Success");

            ResponseFactory.UpdateIndex(
               questions,
               userData.StatementCountOnStart
            );

            Logger.Info($"Adjustment=Questions");
            ResponseFactory.ChoiceShuffle(questions);
            Logger.Info($"Prepare=Logic");
            wait.Message.Value = Properties.Resources.LoadingView_Message_LoadingLogic;
            await Task.Delay(10);

            if (examinationItem.Skill == "Q")
            {
                //指定なしで起動する場合は回答集計表で特定しきる必要があるため、Resumeをonにしない
                userData.IsResume = false;
            }

            // The skill index passed in is the entry for this part, so the logic's statement
            // lookups resolve against it.
            LegacyExaminationLogicBase logic =
                new BeltaLorExaminationLogic
                (setting,
                userData,
                this.EnvironmentService,
                questions,
                userService,
                examinationItem.StatementCount,
                dataIndex[partItem.Part]
                )
                ;
            await Task.Delay(10);

            Logger.Info("Prepare=ViewModel");
            wait.Message.Value = Properties.Resources.LoadingView_Message_GenerateUI;
            await Task.Delay(10);

            var examViewModel = new LorvevikExamViewModel(logic);
            // The finish type is read from the user data when the event fires, not when the
            // handler is attached.
            examViewModel.FinishedEvent += () =>
            {
                // 被験者の試験が終了したので、試験終了画面へ
                compeletionSource.TrySetResult(userData.FinishType);
            };

            examViewModel.ErrorEvent += () =>
            {
                // 例外が起きたので、例外画面へ
                compeletionSource.TrySetException(
                    new CbtException(
                        CbtExceptionType.InternalError,
                        "Cant continue examination"
                    )
                );
            };

            this.CurrentContent = examViewModel;
            Logger.Info($"StartExamination=Success");

            // Awaiting rethrows the CbtException set by the error handler, so Result is read only
            // after a successful finish.
            await compeletionSource.Task;
            return compeletionSource.Task.Result;
        }
    }
}
