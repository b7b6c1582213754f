/*
 * Wraps the outcome of a lock request made on ServiceLocks under a key, and releases that lock
 * when disposed. Dispose releases at most once, and only if the lock was acquired. When it was not
 * acquired, LockErrorMessage carries the reason.
 */
using Velvizo.ModelerEngine.Common;
using System;
using System.Runtime.CompilerServices;

namespace Velvizo.ModelerEngine.Solution
{
	public sealed class LockAccess : IDisposable
	{
		private readonly string _key;
		private readonly ServiceLocks _locks;

		private bool _disposed;

		public bool LockAcquired { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
		public string LockErrorMessage { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal LockAccess(ServiceLocks locks, string key, bool acquired, string message)
		{
			_locks = locks;
			_key = key;
			_disposed = false;
			LockAcquired = acquired;
			LockErrorMessage = message;
		}

		/// <summary>
		/// Builds a failed access with no locks and no key. Because LockAcquired is false, Dispose
		/// never touches the null _locks.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static LockAccess CreateErrorAccess(string description)
		{
			return new LockAccess(null, null, false, description);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			// The _disposed flag stops repeated Dispose calls from releasing the key twice.
			if(!_disposed)
			{
				_disposed = true;
				if(LockAcquired)
					_locks.Release(_key);
			}
		}
	}
}
