/*
 * Evaluates calls to a fixed set of functions at compile time into a Cell, choosing the branch by
 * the exact identifier string. Char and DATEVALUE check the argument count and require each
 * argument to compile to a constant before building the value. NameOf and FieldLength delegate to
 * their own compilers. On failure an error goes to the context, value is an empty Cell and the
 * result is false.
 */
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using System;
using System.Runtime.CompilerServices;
using Cell = Velvizo.Extensibility.Operation.Cell;
namespace Velvizo.Execution.Compiling.Compilers
{
/// <summary>
/// Responsable de compilar llamadas a funciones constantes
/// </summary>
internal sealed class ConstantFunctionCompiler
{
	private readonly ICompileContext _context;
	private readonly FunctionCall _call;
	[MethodImpl(MethodImplOptions.NoInlining)]
	public ConstantFunctionCompiler(ICompileContext context, FunctionCall call)
	{
		_context = context;
		_call = call;
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	private Boolean VerifyParameterCount(Int32 expected)
	{
		if (_call.Parameters.Count != expected)
		{
			_context.Errors.AddParameterCountMismatch(_call.FirstToken, expected, _call.Parameters.Count);
			return false;
		}
		return true;
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	public Boolean CompileValue(out Cell value)
	{
		// The string switch is exact and case-sensitive, and any other identifier falls to
		// CompileError.
		switch (_call.Identifier)
		{
			case "Util.Char": return CompileChar(out value);
			case "DATEVALUE": return CompileDate(out value);
			case "Util.NameOf": return CompileNameOf(out value);
			case "FieldLength": return CompileFieldLength(out value);
			default: return CompileError(out value);
		}
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	private Boolean CompileChar(out Cell value)
	{
		// Short-circuiting checks the count before Parameters[0] is read. If the argument is not a
		// constant, no range error is added here.
		if (VerifyParameterCount(1) && _call.Parameters[0].CompileValue(_context, out Cell parameter))
		{
			var codeValue = (Int32) parameter;
			// For example, 65 gives "A", while 256 or -1 report the range error.
			if (codeValue >= 0 && codeValue <= 255)
			{
				value = (Cell) Char.ToString((Char) codeValue);
				return true;
			}
			_context.Errors.Add(
				_call.Parameters[0].FirstToken,
				"Valor fuera de rango: 0 - 255"
			);
		}
		value = new Cell();
		return false;
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	private Boolean CompileDate(out Cell value)
	{
		// The arguments are compiled in order, and a failure stops the later ones from being
		// compiled.
		if (VerifyParameterCount(3)
			&& _call.Parameters[0].CompileValue(_context, out Cell year)
			&& _call.Parameters[1].CompileValue(_context, out Cell month)
			&& _call.Parameters[2].CompileValue(_context, out Cell day))
		{
			var y = (Int32) year;
			var m = (Int32) month;
			var d = (Int32) day;
			if (ValidateDate(y, m, d))
			{
				// This cannot throw, because ValidateDate has already checked every part.
				value = (Cell) new DateTime(y, m, d);
				return true;
			}
		}
		value = new Cell();
		return false;
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	private Boolean CompileNameOf(out Cell value)
	{
		var nameof = new UtilNameOfCompiler(_context, _call);
		return nameof.CompileLiteral(out value);
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	private Boolean CompileFieldLength(out Cell value)
	{
		var fieldLength = new FieldLengthCompiler(_context, _call);
		return fieldLength.CompileLiteral(out value);
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	private Boolean ValidateDate(Int32 year, Int32 month, Int32 day)
	{
		// Valida que la fecha sea válida
		if (year < 1 || year > 9999)
		{
			// Only the first bad part is reported, in the order year, month, day. This order also
			// means DaysInMonth is reached only with a year and month in range, where it would
			// otherwise throw.
			_context.Errors.Add(
				_call.Parameters[0].FirstToken,
				"El año debe ser un número entre 1 y 9999"
			);
		}
		else if (month < 1 || month > 12)
		{
			_context.Errors.Add(
				_call.Parameters[1].FirstToken,
				"El mes debe ser un número entre 1 y 12"
			);
		}
		else if (day < 1 || day > 31 || day > DateTime.DaysInMonth(year, month))
		{
			// The day is checked against the real month length, so (2023, 2, 29) is reported here
			// while (2024, 2, 29) passes.
			_context.Errors.Add(
				_call.Parameters[2].FirstToken,
				"Día no válido para el mes dado"
			);
		}
		else
		{
			return true;
		}
		return false;
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	private Boolean CompileError(out Cell value)
	{
		value = new Cell();
		_context.Errors.Add(
			_call.FirstToken,
			"Función no válida"
		);
		return false;
	}
}
}
