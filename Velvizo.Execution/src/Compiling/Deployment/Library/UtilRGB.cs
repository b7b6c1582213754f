/*
 * Evaluates Red, Green and Blue in that order, narrows each to a byte under overflow checking, and
 * formats the three bytes as two-digit hexadecimal.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	/// <summary>
	/// The HTML colour "#RRGGBB" of three components from 0 to 255, e.g. rgb(255, 128, 0) gives
	/// "#FF8000"; a component outside that range throws.
	/// </summary>
	[Serializable]
	internal sealed class UtilRGB : ICompiledExpression
	{
		public ICompiledExpression Red { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public ICompiledExpression Green { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public ICompiledExpression Blue { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<Cell> Execute(IExecutionContext context)
		{
			// checked makes the cast throw OverflowException for -1 or 256 instead of wrapping to
			// 255 or 0; an out-of-range Red throws before Green is evaluated.
			var red = checked((byte)(int)await Red.Execute(context));
			var green = checked((byte)(int)await Green.Execute(context));
			var blue = checked((byte)(int)await Blue.Execute(context));
			// X2 pads each byte to two upper-case digits, so 8 becomes 08.
			return (Cell)string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}", red, green, blue);
		}
	}
}
