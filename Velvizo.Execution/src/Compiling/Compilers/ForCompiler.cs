using Velvizo.Execution.SyntaxTree.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Compiling.Deployment.Statements;

namespace Velvizo.Execution.Compiling.Compilers
{
	internal sealed class ForCompiler
	{
		#region construction
		public ForCompiler(FunctionCompileContext context, ForStatement statement)
		{
			_context = context;
			_for     = statement;
		}
		#endregion
		#region interface
		public ICompiledStatement Compile()
		{
			// Object initializer members are evaluated in order, so the counter initializer is
			// compiled against the context before the condition, the advance statement and the
			// ForBlock body.
			return new CompiledFor()
			{
				InitializeStatement = _for.CounterInitialize.CompileStatement(_context),
				ContinueCondition = _for.ContinueCondition.CompileExpression(_context),
				AdvanceStatement = _for.CounterAdvance.CompileStatement(_context),
				Block = _for.Body.CompileBlock(_context, BlockTypes.ForBlock)
			};
		}
		#endregion
		#region private
		private readonly FunctionCompileContext _context;
		private readonly ForStatement _for;
		#endregion
	}
}
