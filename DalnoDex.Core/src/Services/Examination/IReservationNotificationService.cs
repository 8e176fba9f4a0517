/*
 * Declares server-side notifications (Master prefix) and tablet notifications for the start,
 * finish and progress of answering, each keyed by a response path. Start and finish come in
 * blocking and Task forms, while progress exists only as a Task. Only the Master variant of
 * progress also takes a login id.
 */
using System.Threading.Tasks;

namespace DalnoDex.Core.Services.Examination
{
    public interface IReservationNotificationService
    {
        #region サーバ通知

        // 解答開始通知（※試行では開始処理が行われない）
        void MasterNotifyStart(string responsePath);

        Task MasterNotifyStartAsync(string responsePath);

        // 解答終了通知
        void MasterNotifyFinish(string responsePath);

        Task MasterNotifyFinishAsync(string responsePath);

        // 受験進捗状況通知
        Task MasterNotifyProgressAsync(string responsePath, string loginId);


        #endregion

        #region タブレット通知

        // 解答開始通知
        void NotifyStart(string responsePath);

        // 解答開始通知
        Task NotifyStartAsync(string responsePath);

        // 解答終了通知
        void NotifyFinish(string responsePath);

        // 解答終了通知
        Task NotifyFinishAsync(string responsePath);

        // 受験進捗状況通知
        Task NotifyProgressAsync(string responsePath);

        #endregion
    }
}
