/*
 * Shows the examination menu and turns the user's choice into a single awaited result. Every menu
 * event shares one TaskCompletionSource. Starting or summarizing an exam completes it with a
 * SelectedExamination; logout, token cancellation or a five-minute timer cancel it. The
 * finish-certificate and user-report buttons fault it with a CbtException whose type tells the
 * caller which button was pressed. Resetting an exam and the exam-data version and download
 * requests are handled in place and leave the result pending, so the menu stays up.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models.Login;
using DalnoDex.Core.Services.Examination;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Menu;
using DalnoDex.FrontEnd.BeltaLor.ViewModels;
using DalnoDex.Core.Clients;
using DalnoDex.Common.Scenarios;
using DalnoDex.Common.Utils;
using System.Threading;
using System.Timers;

namespace DalnoDex.FrontEnd.BeltaLor.Scenarios.SubScenarios
{
    public class ExaminationMenuSubScenario : ViewModelScenarioBase
    {
        public ExaminationMenuSubScenario(ViewModelScenarioBase scenario) : base(scenario)
        {
        }
        public async Task<SelectedExamination> ShowExaminationMenuAsync(User user, MenuResponse menuResponse,
            ILoginResponse loginResponse, string macAddress, CancellationToken token)
        {

            // The try-set calls below mean only the first of the competing events decides the
            // outcome; later ones are ignored.
            TaskCompletionSource<SelectedExamination> result = new TaskCompletionSource<SelectedExamination>();

            // Cancelling the token cancels the result, which makes the final await throw for the
            // caller.
            token.Register(() =>
            {
                result.TrySetCanceled();
            });

            // Only one section is shown, built from the examination header and list in the
            // response.
            var examSection = new List<TestSection>
            {
                new TestSection(menuResponse.ExaminationHeader, menuResponse.ExaminationList)
            };

            var menuViewModel = new BeltaLorMenuViewModel(user, examSection, loginResponse, true);

            // 受験開始ボタンを押した時の処理
            menuViewModel.StartExaminationEvent += (examinationItem) =>
            {
                Logger.Info("Select=Examination");
                result.TrySetResult(new SelectedExamination
                {
                    Item = examinationItem,
                    SelectedAction = SelectedAction.Start
                });
            };

            // [Summary]
            menuViewModel.SummaryEvent += (examinationItem) =>
            {
                Logger.Info("Select=Summary");
                result.TrySetResult(new SelectedExamination
                {
                    Item = examinationItem,
                    SelectedAction = SelectedAction.Summary
                });
            };

            // ログアウトを選択した時の処理
            menuViewModel.LogoutEvent += () =>
            {
                result.TrySetCanceled();
            };

            // リセットを選択した時の処理
            menuViewModel.ResetEvent += async (ExaminationListItem item) =>
            {
                // The reset runs only after the user confirms with OK; the item's Skill fills in
                // the confirmation text.
                if (MessageBoxUtil.Show(
                        string.Format(Resources.MenuView_ResetDialog_Confirm_Message,
                            item.Skill),
                        Resources.MenuView_ResetDialog_Confirm_Title, MessageBoxButton.OKCancel,
                        MessageBoxUtilStatus.Warning) == MessageBoxResult.OK)
                {
                    var service = new MasterService(macAddress, user, ClientSettings.Default.MasterBaseUrl);
                    // On success the item's status goes back to NotStart so the menu shows it as
                    // not yet taken; on failure only a warning is shown. Either way the menu stays
                    // open.
                    if (await service.ResetAsync(item.ReservationId))
                    {
                        item.TakeExamStatus = ExaminationItemStatus.NotStart;
                        MessageBoxUtil.Show(Resources.MenuView_ResetDialog_Success_Message,
                            Resources.MenuView_ResetDialog_Success_Title, MessageBoxButton.OK,
                            MessageBoxUtilStatus.Information);
                    }
                    else
                    {
                        MessageBoxUtil.Show(Resources.MenuView_ResetDialog_Failure_Message,
                            Resources.MenuView_ResetDialog_Failure_Title, MessageBoxButton.OK,
                            MessageBoxUtilStatus.Warning);
                    }
                }
            };

            // Version checks and downloads are forwarded to the remote client for this item and
            // user, and the handler hands the client's task back to the view model.
            menuViewModel.ExamDataCheckVersionEvent += item =>
            {
                return RemoteClient.ExamData(item, user)
                    .CheckVersionAsync<ExamDataCheckVersionResponse>(new
                    {
                    });
            };

            menuViewModel.ExamDataDownloadEvent += (item, file) =>
            {
                return RemoteClient.ExamData(item, user).DownloadAsync<ExamDataDownloadResponse>(new
                {
                    code = file.Code,
                    name = file.Name
                });
            };

            // 　メッセージ
            menuViewModel.Message.Value = menuResponse.Message.Replace("\t", "").Replace("\n", "");
            menuViewModel.Name.Value = menuResponse.Name;

            // [修了証]
            menuViewModel.ShowFinishCertificate = menuResponse.ShowFinishCert;
            // The certificate button is enabled exactly when it is shown. Pressing it disables the
            // button and faults the result with the FinishCertificate type instead of returning a
            // selection.
            menuViewModel.EnableFinishCertificate = menuResponse.ShowFinishCert;
            menuViewModel.FinishCertificateEvent += () =>
            {
                menuViewModel.EnableFinishCertificate = false;
                result.SetException(new CbtException(CbtExceptionType.FinishCertificate, (string)null));
            };
            // An empty report name is used when the response has no exam group property.
            menuViewModel.FinishCertificateReportName = menuResponse.ExamGroupProperty != null
                ? menuResponse.ExamGroupProperty.FinishCertificateReportName
                : "";

            // [成果物]
            menuViewModel.ShowUserReport = menuResponse.UserReport != null &&
                                           (menuResponse.UserReport.UserReportStatus == 2 ||
                                            menuResponse.UserReport.UserReportStatus == 3);
            // A report with status 2 is shown but disabled, and status 3 is shown and enabled; any
            // other status, or a missing report, hides it.
            menuViewModel.EnableUserReport =
                menuResponse.UserReport != null && menuResponse.UserReport.UserReportStatus == 3;
            // Like the certificate button, pressing this disables it and faults the result, here
            // with the UserReport type.
            menuViewModel.UserReportEvent += () =>
            {
                menuViewModel.EnableUserReport = false;
                result.SetException(new CbtException(CbtExceptionType.UserReport, (string)null));
            };
            menuViewModel.UserReportName = menuResponse.UserReport?.UserReportLabel;
            menuViewModel.UserReportButtonName = menuResponse.UserReport?.UserReportButtonLabel;

            // 300,000 ms is five minutes from when the menu is shown. Nothing here restarts the
            // timer, so the menu is cancelled after that time even while in use. The using block
            // disposes the timer once the awaited result is available.
            using (System.Timers.Timer timer = new System.Timers.Timer(300_000))
            {
                // The handler stops the timer so it acts only once, then cancels the result unless
                // another event has already set it.
                timer.Elapsed += (object sender, ElapsedEventArgs args) =>
                {
                    if (timer != null && timer.Enabled)
                    {
                        timer.Stop();
                    }
                    result?.TrySetCanceled();
                };
                timer.Start();
                // The view is displayed only after the timer runs and every handler is attached,
                // so no choice can arrive before the result can receive it.
                CurrentContent = menuViewModel;
                Logger.Info("ShowMenu=Success");
                return await result.Task;
            }
        }

    }

    /// <summary>
    /// Carries the list item the user acted on and whether they chose to start it or view its
    /// summary.
    /// </summary>
    public class SelectedExamination
    {
        public ExaminationListItem Item;
        public SelectedAction SelectedAction;
    }
}
