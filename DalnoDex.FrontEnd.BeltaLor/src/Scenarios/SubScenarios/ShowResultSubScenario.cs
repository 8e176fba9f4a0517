using System.Threading.Tasks;
using DalnoDex.Common.Scenarios;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Utils;

namespace DalnoDex.FrontEnd.BeltaLor.Scenarios.SubScenarios
{
    /// <summary>
    /// Result screen of a graded exam: fetches the result of the reservation from the current
    /// server and shows it until it is closed.
    /// </summary>
    internal class ShowResultSubScenario : ViewModelScenarioBase
    {
        private readonly Machine _machine;

        public ShowResultSubScenario(BeltaLorScenario scenario) : base(scenario)
        {
            _machine = scenario.Machine;
        }

        public async Task ShowResult(User user, ExaminationListItem examinationItem)
        {
            Logger.Info($"ShowResult reservationId={examinationItem.ReservationId}");
            await ShowResult(_machine.MacAddress, user, RemoteClient.BaseUrl, examinationItem, "YOUR_SUMMARY_COMMON_KEY");
        }
    }
}
