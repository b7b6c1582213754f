/*
 * Extends the method compiler contract with compiling into an expression that yields a value.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;

namespace Velvizo.Execution.Compiling.Compilers
{
	internal interface IFunctionCompiler: IMethodCompiler
	{
		ICompiledExpression CompileExpression();
	}
}
