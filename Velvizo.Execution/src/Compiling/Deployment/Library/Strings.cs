/*
 * Compiled string-library expressions that evaluate their child expressions against the shared
 * execution context, cast each resulting Cell to a .NET type, and wrap the .NET string operation's
 * result back in a Cell. Within each Execute, child expressions are awaited one at a time in a
 * fixed order, so their effects occur in that order. An optional child left null selects the
 * overload without that argument.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility;
using Velvizo.Extensibility.Operation;
#pragma warning disable IDE0059,IDE0060
namespace Velvizo.Execution.Compiling.Deployment.Library
{
	[Serializable]
	internal sealed class StringFormatDecimal : ICompiledExpression
	{
		public ICompiledExpression Value { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public ICompiledExpression Format { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public ICompiledExpression OptionalCultureName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<Cell> Execute(IExecutionContext context)
		{
			// Value is evaluated before Format; with no culture expression, ToString(format) uses
			// the current thread culture.
			var value = (decimal)(Cell)await Value.Execute(context);
			var format = (string)(Cell)await Format.Execute(context);
			if (OptionalCultureName is null)
				return (Cell)value.ToString(format);
			// CreateSpecificCulture turns a neutral name such as "fr" into a specific culture such
			// as "fr-FR", which number formatting requires.
			var culture = System.Globalization.CultureInfo.CreateSpecificCulture((string)(Cell)await OptionalCultureName.Execute(context));
			return (Cell)value.ToString(format, culture);
		}
	}

	[Serializable]
	internal sealed class StringFormatText : ICompiledExpression
	{
		public ICompiledExpression Text { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public List<ICompiledExpression> Values { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<Cell> Execute(IExecutionContext context)
		{
			var ts = (string)(Cell)await Text.Execute(context);
			// Every value is cast to string first, so numeric format specifiers like {0:N2} in the
			// text have no effect on them.
			var vs = new string[Values.Count];
			for (var i = 0; i < Values.Count; i++)
				vs[i] = (string)(Cell)await Values[i].Execute(context);
			// The cast to object[] passes the array as the params argument list rather than as one
			// single argument.
			return (Cell)string.Format(ts, (object[])vs);
		}
	}

	[Serializable]
	internal sealed class StringIndexOf : ICompiledExpression
	{
		public ICompiledExpression Text { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public ICompiledExpression Searching { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public ICompiledExpression OptionalStartIndex { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<Cell> Execute(IExecutionContext context)
		{
			// Searching is evaluated before Text, the reverse of the property order.
			var searching = (string)(Cell)await Searching.Execute(context);
			var text = (string)(Cell)await Text.Execute(context);
			if (OptionalStartIndex is null)
				return (Cell)(int?)text.IndexOf(searching);
			var startIndex = (int)(Cell)await OptionalStartIndex.Execute(context);
			return (Cell)(int?)text.IndexOf(searching, startIndex);
		}
	}

	[Serializable]
	internal sealed class StringIsNullOrEmpty : ICompiledExpression
	{
		public ICompiledExpression Value { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<Cell> Execute(IExecutionContext context)
		{
			var v = await Value.Execute(context);
			// Compares Cells directly, so a null Cell or one holding "" gives true, while " "
			// gives false.
			return (Cell)(bool?)(v == (Cell)null || v == (Cell)"");
		}
	}
}
