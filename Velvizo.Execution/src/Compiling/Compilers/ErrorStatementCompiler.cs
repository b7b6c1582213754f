/*
 * Stands in for calls that cannot be compiled: it accepts 0 to 999 parameters and any element
 * type, and yields an error statement or a literal 0.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;

namespace Velvizo.Execution.Compiling.Compilers
{
	internal sealed class ErrorStatementCompiler : IStatementCompiler, IMethodCompiler, IFunctionCompiler
	{
		public int MinParameters => 0;
		public int MaxParameters => 999;
		public bool AcceptsElementType => true;

		public ICompiledStatement Compile() => new CompiledErrorStatement();
		public ICompiledExpression CompileExpression() => new CompiledLiteral(0);
	}
}
