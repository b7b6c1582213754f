using System;
using System.Threading;

namespace Velvizo.MemoryDB.Storage
{
	/// <summary>
	/// Timestamp generator that is guaranteed to produce monotonically increasing values, even at high speed.
	/// </summary>
	internal static class TimestampGenerator
	{
		/// <summary>
		/// The last timestamp that was generated.
		/// </summary>
		static long _lastTimeStamp = DateTime.UtcNow.Ticks;

		/// <summary>
		/// Generates a timestamp.
		/// </summary>
		/// <returns>A UTC timestamp greater than any previously generated one</returns>
		public static DateTime Generate()
		{
			// The loop retries until no other thread has changed the last value between reading it
			// and storing the new one.
			long orig, next;

			do
			{
				orig = _lastTimeStamp;
				long now = DateTime.UtcNow.Ticks;
				// If the clock has not moved or has gone back, one tick is added, so with a last
				// value of 100 and a clock of 90 the result is 101.
				next = Math.Max(now, orig + 1);
			}
			while (Interlocked.CompareExchange(ref _lastTimeStamp, next, orig) != orig);

			// The value comes from the stored ticks, so it always matches what the next caller
			// compares against.
			return new DateTime(next);
		}
	}
}
