/*
 * Serializes work on a shared section: GetAccess awaits a one-slot semaphore through
 * AccessGrant.Create, and the caller frees the slot by disposing the returned grant.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Velvizo.Execution.Services
{
	public sealed class AccessController : IDisposable
	{
		private readonly SemaphoreSlim _slim;
		private bool _disposed;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			if (!_disposed)
			{
				_disposed = true;

				_slim.Dispose();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<AccessGrant> GetAccess() => await AccessGrant.Create(_slim);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public AccessController()
		{
			// Initial and maximum count of 1 let only one grant hold the slot at a time.
			_slim = new SemaphoreSlim(1, 1);
		}

	}
}
