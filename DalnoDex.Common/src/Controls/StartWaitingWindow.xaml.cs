/*
 * Waits for a start time. Initialize stores the time and a message template, starts a one-second
 * DispatcherTimer and runs one tick at once. Each tick fills %start_time% and %current_time% in
 * HH:mm:ss form and closes the window once the current time is past the start time. OnClosed stops
 * and detaches the timer.
 */
using System;
using System.Windows;

namespace DalnoDex.Common.Controls
{
	/// <summary>
	/// 試験開始を待っている時のウインドウ
	/// </summary>
	public partial class StartWaitingWindow : Window
	{
		private System.Windows.Threading.DispatcherTimer _timer;
		private DateTime _startTime;
		private string _waitingMessage;

		public StartWaitingWindow()
		{
			InitializeComponent();
		}

		public void Initialize(DateTime startTime, string waitingMessage)
		{
			this._startTime = startTime;
			this._waitingMessage = waitingMessage ?? "試験開始時刻（%start_time%）まで、そのままお待ちください。<br/>試験開始時刻になりますと、自動的に試験が始まります。<br/>現在時刻 %current_time%";
			this._timer = new System.Windows.Threading.DispatcherTimer
			{
				Interval = TimeSpan.FromSeconds(1)
			};
			this._timer.Tick += Timer_Tick;
			this._timer.Start();

			// The immediate tick shows the message without waiting one second; if startTime has
			// already passed, the window closes inside Initialize.
			Timer_Tick(null, null);
		}

		private void Timer_Tick(object sender, EventArgs e)
		{
			var now = DateTime.Now;

			var text = this._waitingMessage.Replace("%start_time%", this._startTime.ToString("HH:mm:ss")).Replace("%current_time%", now.ToString("HH:mm:ss"));
			this.Message.Source = text;

			// The comparison is strict, so at exactly startTime the window stays open until a
			// later tick.
			if (now > this._startTime)
			{
				this._timer.Stop();
				this.Close();
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			if (this._timer != null)
			{
				this._timer.Stop();
				this._timer.Tick -= Timer_Tick;
				this._timer = null;
			}

			base.OnClosed(e);
		}

	}
}
