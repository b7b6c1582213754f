/*
 * Event data holding a package name and an object name, set by the constructor and writable
 * afterwards. The NotNull marks only inform code analysis; the constructor stores whatever strings
 * it receives, null included.
 */
using System;
using JetBrains.Annotations;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Server.Front
{
	public sealed class RequestObjectEventArgs : EventArgs
	{
		private string _packageName;
		private string _objectName;
		[NotNull]
		public string PackageName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _packageName;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_packageName = value;
			}
		}
		[NotNull]
		public string ObjectName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _objectName;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_objectName = value;
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public RequestObjectEventArgs([NotNull] string packageName, [NotNull] string objectName)
		{
			PackageName = packageName;
			ObjectName = objectName;
		}
	}
}
