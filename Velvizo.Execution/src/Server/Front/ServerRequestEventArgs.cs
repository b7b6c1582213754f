/*
 * Event data carrying an IHttpServerContext, set by the constructor and replaceable through the
 * public setter; the NotNull mark on the parameter is not checked at run time.
 */
using System;
using JetBrains.Annotations;
using System.Runtime.CompilerServices;
using Velvizo.Execution.Node;

namespace Velvizo.Execution.Server.Front
{
	public sealed class ServerRequestEventArgs : EventArgs
	{
		private IHttpServerContext _context;
		public IHttpServerContext Context
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _context;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_context = value;
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ServerRequestEventArgs([NotNull] IHttpServerContext context)
		{
			Context = context;
		}
	}
}
