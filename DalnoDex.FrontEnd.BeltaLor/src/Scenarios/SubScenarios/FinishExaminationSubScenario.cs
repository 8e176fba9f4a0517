/*
 * Marks the user's aggregate data as finished and saves it, then notifies the reservation service
 * of the finish, retrying until the notification succeeds.
 */
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Services.Examination;
using DalnoDex.Core.Services.Users;
using DalnoDex.Core.Utils;
using DalnoDex.Common.Scenarios;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace DalnoDex.FrontEnd.BeltaLor.Scenarios.SubScenarios
{
    internal class FinishExaminationSubScenario : ViewModelScenarioBase
    {
        public FinishExaminationSubScenario(ViewModelScenarioBase scenario) : base(scenario)
        {
        }
        public async Task<bool> NotifyFinishAsync(Machine machine, UserAggregateService userService, IReservationNotificationService reservationNotificationService,
            ExaminationListItem examinationItem)
        {
            // The finish flag and time are saved before any network call, so they persist even if
            // notifying keeps failing.
            userService.UserAggregateData.IsFinish = 1;
            userService.UserAggregateData.FinishedAt = DateTime.Now;
            userService.SaveAll();

            // Each failure shows a message and tries again. The loop is left only when the notify
            // call returns without throwing, so this method never returns false.
            while (true)
            {
                try
                {
                    // The path passed identifies the responses for this user, skill, machine
                    // address and reservation.
                    await reservationNotificationService.NotifyFinishAsync(
                        EnvironmentService.GetUserResponsePath(
                            userService.UserAggregateData.UserId,
                            userService.UserAggregateData.Skill,
                            userService.UserAggregateData.MacAddress,
                            examinationItem.ReservationId));
                }
                catch (TaskCanceledException e)
                {
                    // タイムアウト
                    CommunicationError(e, T("Finish_TimeoutError"),
                        MessageBoxButton.OK);
                    // Timeouts and dropped connections both show the timeout message with only an
                    // OK button before retrying.
                    continue;
                }
                catch (HttpRequestException e)
                {
                    // 通信断
                    CommunicationError(e, T("Finish_TimeoutError"),
                        MessageBoxButton.OK);
                    continue;
                }
                catch (Exception e)
                {
                    // Other errors offer OK and Cancel, but the choice is not read, so both
                    // buttons lead to another attempt.
                    CommunicationError(e, T("Finish_CommunicationError"),
                        MessageBoxButton.OKCancel);
                    continue;
                }

                break;
            }

            Logger.Success("NotifyFinishAsync");
            return true;
        }
    }
}
