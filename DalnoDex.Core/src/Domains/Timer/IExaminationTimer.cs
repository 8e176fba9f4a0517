/*
 * Counts down a time limit set by Start and replaced by Next, with Pause, ReStart and Stop. It
 * raises Tick, PageExpire and TotalExpire. TimerMode codes are explicit and skip 4 to 8, so
 * MODE_9_REST is 9.
 */
using System;
using System.Timers;

namespace DalnoDex.Core.Domains.Timer
{
    /// <summary>
    /// 試験の制限時間を数えて定期的にイベントを飛ばすタイマー
    /// </summary>
    public interface IExaminationTimer
    {
        int DisplayRemainTime { get; }

        void Start(int totalTimeLimit);

        void Next(int nextTimeLimit);

        void Stop();

        void Pause();

        void ReStart();

        event EventHandler Tick;

        event EventHandler PageExpire;

        event EventHandler TotalExpire;
    }

    //モード定義
    public enum TimerMode : int
    {
        MODE_1_TOTAL = 1,//試験全体残り時間のみ
        MODE_2_PAGE_LIMITED = 2,//ページ残り時間のみ
        MODE_3_NONE = 3,//共通事前情報のみ
        MODE_9_REST = 9//測定間時間
    }
}
