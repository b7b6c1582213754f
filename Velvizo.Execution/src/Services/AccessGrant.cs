/*
 * Represents one held slot of a semaphore. Create returns the grant only after WaitAsync
 * completes, and Dispose releases that slot, so a using block around the awaited grant bounds the
 * protected work.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Velvizo.Execution.Services
{
	public sealed class AccessGrant : IDisposable
	{
		private readonly SemaphoreSlim _semaphore;
		private bool _disposed;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static async Task<AccessGrant> Create(SemaphoreSlim semaphore)
		{
			var access = new AccessGrant(semaphore);

			await semaphore.WaitAsync();

			return access;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private AccessGrant(SemaphoreSlim semaphore)
		{
			_semaphore = semaphore;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			// The flag limits a grant to a single Release, however many times Dispose is called.
			if (!_disposed)
			{
				_disposed = true;

				_semaphore.Release();
			}
		}

	}
}
