using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalnoDex.Common.Scenarios;
using DalnoDex.Common.ViewModels;
using DalnoDex.Core.Clients;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;

namespace DalnoDex.FrontEnd.BeltaLor.Scenarios.SubScenarios
{
    /// <summary>
    /// Finish-certificate, user-report and summary screens, opened from the menu buttons. The server sends
    /// the report as SVG pages (a JSON array of SVG texts) or as a PDF (base64), encrypted with
    /// the machine key when "encrypted" is 1. A failure is shown and leads back to the menu.
    /// </summary>
    internal class ShowReportSubScenario : ViewModelScenarioBase
    {
        private readonly Machine _machine;

        public ShowReportSubScenario(BeltaLorScenario scenario) : base(scenario)
        {
            _machine = scenario.Machine;
        }

        public async Task ShowFinishCertificate(User user)
        {
            Logger.Info("ShowFinishCertificate");
            // An empty anonymous object is sent as the request body.
            await ShowReport(() => RemoteClient.Masters(user, null).GetFinishCertificateReport(new { }));
        }

        public async Task ShowUserReport(User user, UserReport userReport)
        {
            Logger.Info($"ShowUserReport label={userReport?.UserReportLabel}");
            await ShowReport(() => RemoteClient.Masters(user, null).GetUserReport(new { }));
        }

        public async Task ShowSummary(User user, ExaminationListItem examinationItem)
        {
            Logger.Info($"ShowSummary reservationId={examinationItem.ReservationId}");
            await ShowReport(() => RemoteClient.Masters(user, examinationItem).GetSummary(new { }));
        }

        private async Task ShowReport(Func<Task<ResultResponse>> request)
        {
            Core.Models.Result.ResultResponse report;
            try
            {
                var response = await request();
                response.EnsureSuccessStatusCode();
                // The value is decrypted only when Encrypted is exactly 1; any other value is used
                // as sent.
                var value = response.Encrypted == 1 ? AesUtil.Decrypt(response.Value, _machine.CommonKey) : response.Value;
                report = new Core.Models.Result.ResultResponse
                {
                    Status = 1,
                    Type = response.Type,
                };
                // The match is exact and case-sensitive. Every other type is read as a JSON array
                // of SVG texts.
                if (response.Type == "pdf")
                {
                    // Invalid base64 throws FormatException, which the catch below handles like a
                    // request failure.
                    report.Bytes = Convert.FromBase64String(value);
                }
                else
                {
                    report.Value = CoreJsonConverter.DeserializeObject<List<string>>(value);
                }
            }
            catch (Exception ex)
            {
                // Request, decryption and parse failures all end here: the error is shown and no
                // report screen opens.
                CommunicationError(ex);
                return;
            }

            var closed = new TaskCompletionSource<bool>();
            var viewModel = new ResultViewModel(report);
            viewModel.CloseEvent += () => closed.TrySetResult(true);
            CurrentContent = viewModel;
            // This waits until the report is closed, so the caller resumes only afterwards.
            await closed.Task;
        }
    }
}
