/*
 * Calls Connections.CleanupExpired on a timer: Start creates a System.Timers.Timer that fires
 * every TimerTickInterval, and each tick passes a cutoff TimeoutInterval before the current UTC
 * time. The timer is disabled while a round runs, so rounds do not overlap even when one takes
 * longer than the interval.
 */
using System;
using System.Timers;
using Velvizo.Execution.Running;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Server.Front
{
	internal sealed class SessionCollector
	{
		public const int KeepAliveInterval = 60000;
		public const int TimeoutInterval = 180000;
		public const int TimerTickInterval = 360000;
		private readonly Connections _connections;
		private System.Timers.Timer _timer;
		[MethodImpl(MethodImplOptions.NoInlining)]
		public SessionCollector(Connections connections)
		{
			_connections = connections;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Start()
		{
			_timer = new System.Timers.Timer
			{
				Interval = TimerTickInterval
			};
			_timer.Elapsed += TimerTickHandler;
			_timer.Enabled = true;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void TimerTickHandler(object sender, EventArgs e)
		{
			PauseTimer();
			RunRound();
			// Re-enabling restarts the countdown, so the next tick comes a full interval after
			// this round ends; if CleanupExpired throws, this line is skipped and the timer stays
			// off.
			ResumeTimer();
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PauseTimer()
		{
			_timer.Enabled = false;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ResumeTimer()
		{
			_timer.Enabled = true;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RunRound()
		{
			// Example: a tick at time T passes T minus 180000 ms, three minutes earlier.
			DateTime c = DateTime.UtcNow.AddMilliseconds(0.0 - TimeoutInterval);
			_connections.CleanupExpired(c);
		}
	}
}
