/*
 * Builds an exam view model whose finish command is enabled only while the first answer of the
 * first question has at least one choice selected, and which asks for confirmation when the
 * command runs.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using DalnoDex.Core.Domains.Logic;
using DalnoDex.Core.Models.UserResponse;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DalnoDex.FrontEnd.BeltaLor.ViewModels
{
    public class LorvevikExamViewModel : BeltaLorExamViewModel
    {
        public LorvevikExamViewModel(IExaminationLogic logic) : base(logic)
        {
            // The timer first ticks after 0.1 s and then every 0.1 s, so enablement trails a
            // selection change by up to 0.1 s. Before the first tick the command is executable
            // because initialValue is true. The casts assume the first answer holds a
            // ChoicesUserResponse.
            this.FinishCommand = Observable.Timer(TimeSpan.FromSeconds(0.1), TimeSpan.FromSeconds(0.1))
                                           .Select(a => (ChoicesUserResponse)logic.Questions[0].MainStatements[0]
                                                                                  .Answers[0].Response)
                                           // どれかひとつでも選択されていればOK
                                           .Select(response => response.Choices.Any())
                                           .ToReactiveCommand(initialValue: true);
            FinishCommand.Subscribe(_ =>
                                    {
                                        this.FinishConfirm();
                                    });
        }
    }
}
