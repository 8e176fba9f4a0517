using System.Linq;
using System.Threading.Tasks;
using DalnoDex.Common.Scenarios;
using DalnoDex.Common.ViewModels;
using DalnoDex.Core.Clients;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Services.Users;
using DalnoDex.Core.Utils;

namespace DalnoDex.FrontEnd.BeltaLor.Scenarios.SubScenarios
{
    /// <summary>
    /// Finish screen after an exam, with the server's rating: its messages (or the setting's finish
    /// message when it sends none), and the score and pass/fail unless the rating hides them.
    /// </summary>
    internal class ShowFinishSubScenario : ViewModelScenarioBase
    {
        public ShowFinishSubScenario(ViewModelScenarioBase scenario) : base(scenario)
        {
        }

        public Task ShowFinish(User user, Setting setting, UserAggregateService userService, ReservationRatingResponse rating)
        {
            var source = new TaskCompletionSource<bool>();
            var viewModel = new FinishViewModel(setting, userService, false);

            // Server messages are joined with newlines. Without any, the setting's first finish
            // message is used, and First throws if that list is empty.
            var message = rating?.Messages != null && rating.Messages.Any()
                ? string.Join("\n", rating.Messages.Select(m => m.Value))
                : setting.Finish.Result.Messages.First().Value;
            // A null rating, or any other status, matches no case and adds nothing.
            switch (rating?.PassingStatus)
            {
                case PassingStatus.Passing:
                    // Example: Score 80 gives "\n\n得点: 80\n合格" after the message.
                    message += $"\n\n得点: {rating.Score}\n合格";
                    break;
                case PassingStatus.NotPassing:
                    message += $"\n\n得点: {rating.Score}\n不合格";
                    break;
                case PassingStatus.NoDecision:
                    message += $"\n\n得点: {rating.Score}";
                    break;
            }
            viewModel.Message.Value = message;

            // The task result tells the caller which button ended the screen: false for the score
            // report, true for close.
            viewModel.ScoreReportEvent += () => source.TrySetResult(false);
            viewModel.CloseEvent += () => source.TrySetResult(true);

            CurrentContent = viewModel;
            Logger.Success("ShowFinish");
            return source.Task;
        }
    }
}
