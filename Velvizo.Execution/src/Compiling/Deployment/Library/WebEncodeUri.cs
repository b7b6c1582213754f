/*
 * Evaluates the Text expression and percent-encodes the result as a URI data string, so reserved
 * characters are escaped as well as unsafe ones.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Extensibility;
using Velvizo.Extensibility.Operation;


namespace Velvizo.Execution.Compiling.Deployment.Library
{
	[Serializable]
	internal sealed class WebEncodeUri : ICompiledExpression
	{
		private ICompiledExpression m_text;

		#region Public members

		public ICompiledExpression Text
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return m_text; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { m_text = value; }
		}

		#region ICompiledExpression Members

		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<Cell> Execute(IExecutionContext context)
		{
			// EscapeDataString escapes reserved characters too, so "a b&c/d" becomes
			// "a%20b%26c%2Fd".
			return System.Uri.EscapeDataString((string)Cell.NonNull(await Text.Execute(context)));
		}

		#endregion

		#endregion
	}
}
