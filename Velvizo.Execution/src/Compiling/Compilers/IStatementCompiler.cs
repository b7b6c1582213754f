/*
 * Extends the method compiler contract with compiling into an executable statement.
 */
using Velvizo.Execution.Compiling.Deployment.Statements;

namespace Velvizo.Execution.Compiling.Compilers
{
	internal interface IStatementCompiler: IMethodCompiler
	{
		ICompiledStatement Compile();
	}
}
