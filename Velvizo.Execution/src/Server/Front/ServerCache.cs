/*
 * Holds one cached source string, exposed as CachedJS, with a flag that says whether it has been
 * set. Until CacheJS is called, JSCached is false and CachedJS is null; each later call replaces
 * the string.
 */
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace Velvizo.Execution.Server.Front
{
	internal sealed class ServerCache
	{
		private bool _jsCached;
		private string _cachedJS;
		private readonly object _myLock;
		public bool JSCached
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _jsCached;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				_jsCached = value;
			}
		}
		[CanBeNull]
		public string CachedJS
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _cachedJS;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				_cachedJS = value;
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CacheJS([NotNull] string source)
		{
			// The lock keeps concurrent CacheJS calls from interleaving, but the getters read
			// without it.
			lock(_myLock)
			{
				CachedJS = source;
				JSCached = true;
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ServerCache()
		{
			_myLock = new object();
		}
	}
}
