using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Statements;
using StringTable = MYcw9uffxdYPAXmUtn;

namespace Velvizo.Execution.Compiling.Compilers
{
	/// <summary>
	/// 	Implements a compiler for a Break statement.
	/// </summary>
	internal sealed class BreakCompiler
	{
		private readonly FunctionCompileContext _context;
		private readonly BreakStatement _break;

		/// <summary>
		/// 	Creates a new instance of a BreakCompiler.
		/// </summary>
		/// <param name="context">
		/// 	The context for the compilation a user function.
		/// </param>
		/// <param name="statement">
		/// 	The break statement that is being compiled.
		/// </param>
		public BreakCompiler(FunctionCompileContext context, BreakStatement statement)
		{
			_context = context;
			_break = statement;
		}

		/// <summary>
		/// 	Compiles the break statement.
		/// </summary>
		/// <returns>
		/// 	An compiled statement that represents the statement.
		/// </returns>
		public ICompiledStatement Compile()
		{
			// A break outside a context that allows breaking or skipping is reported at its first
			// token. It then compiles to null, which the enclosing block skips.
			if (_context.CanBreakOrSkip)
				return new CompiledBreak();

			_context.Errors.Add(_break.FirstToken, StringTable.pyM1eVFCveMv9BuGJ6(70));
			return null;
		}
	}
}
