/*
 * Codes 0 to 6, where NoDialog (0) is the zero value, so an unset field means no dialog is shown.
 */
namespace DalnoDex.Core.Domains.Dialog
{
    public enum ExaminationDialogType
    {
        NoDialog = 0,       //ダイアログなし
        NoAnswer = 1,       //できていないものがあるか確認ダイアログ
        MoveNextFinish = 2, //解答終了し、次の問題ボタン押下
        DemoFinish = 3,     //解答予約実施・試行状態で解答終了ボタン押下
        Finish = 4,         //解答終了し、次の問題ボタンでもなく解答中断でもない、終了ボタン押下
        RequireAnswer = 5,  //解答必須
        Suspend = 6,        //用紙回収確認ダイアログ
    }
}
