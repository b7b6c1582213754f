/*
 * Syntax-tree statement that compiles into an executable statement within a function compile
 * context and keeps its settable first token.
 */
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;

namespace Velvizo.Execution.SyntaxTree.Interfaces
{
	public interface IStatement
	{ 
		ICompiledStatement CompileStatement(FunctionCompileContext context);
		IToken FirstToken { get; set; }
	}
}
