using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Setters;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Statements;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Extensibility.Operation;
using StringTable = MYcw9uffxdYPAXmUtn;

namespace Velvizo.Execution.Compiling.Compilers
{
	/// <summary>
	/// 	Implements a compiler for a block of code.
	/// </summary>
	internal sealed class BlockCompiler
	{
		private readonly FunctionCompileContext _context;
		private readonly IBlock _block;

		/// <summary>
		/// 	Creates a new instance of a BlockCompiler.
		/// </summary>
		/// <param name="context">
		/// 	The context for the compilation a user function.
		/// </param>
		/// <param name="block">
		/// 	The block of code that is being compiled.
		/// </param>
		public BlockCompiler(FunctionCompileContext context, IBlock block)
		{
			_context = context;
			_block = block;
		}

		/// <summary>
		/// 	Performs the compilation process.
		/// </summary>
		/// <param name="type">
		/// 	The type of block to compile.
		/// </param>
		/// <returns>
		/// 	A new instance of a <see cref="CompiledBlock">CompiledBlock</see>.
		/// </returns>
		public CompiledBlock Compile(BlockTypes type)
		{
			bool reported = false;

			// StartBlock and EndBlock bracket every statement, so the context's scope and
			// reachability state cover just this block. EndBlock must run even when statements
			// report errors.
			_context.StartBlock(type);

			var result = new CompiledBlock();

			foreach (IStatement statement in _block.Statements)
			{
				// Unreachable code is reported once per block, at the first unreachable statement.
				// Later statements are still compiled, so their own errors still surface.
				if (!reported && _context.CurrentlyUnreacheable())
				{
					_context.Errors.Add(statement.FirstToken, StringTable.pyM1eVFCveMv9BuGJ6(13364));
					reported = true;
				}

				ICompiledStatement compiled = statement.CompileStatement(_context);

				// A statement that compiles to null, such as a rejected break, is dropped rather
				// than added to the block.
				if (compiled != null) { result.Statements.Add(compiled); }
			}

			_context.EndBlock();

			return result;
		}
	}
}
