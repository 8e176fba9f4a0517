/*
 * Overrides the index-button handler so that jumping to a question turns off the exam's buttons
 * and turns them back on only after a configured delay.
 */
using System.Threading.Tasks;
using DalnoDex.Common.Models;
using DalnoDex.Core.Domains.Logic;

namespace DalnoDex.FrontEnd.BeltaLor.ViewModels
{
    public class BeltaLorExamViewModel : DalnoDex.Common.ViewModels.ExamViewModel
    {
        public BeltaLorExamViewModel(IExaminationLogic logic) : base(logic)
        {

        }

        //indexボタンにコマンド登録
        public override void ClickIndex(StatementItem item)
        {
            // The buttons are turned off before Move so no second index click lands during the
            // jump, and only the delayed task below turns them back on.
            IsButtonEnabled.Value = false;

            var mainStatement = (MainStatementItem) item;

            Logic.Move(mainStatement.Question);

            //遷移直後にindexボタン連打を防ぐためdelay処理
            Task.Run(async () =>
            {
                await Task.Delay(Setting.Exam.ButtonDisableTime);

                IsButtonEnabled.Value = true;
            });
        }
    }
}
