/*
 * Expression node whose CompileValue reports through its bool whether a compile-time constant Cell
 * is available; otherwise CompileExpression gives an executable form, and FirstToken gives the
 * node's first token.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.SyntaxTree.Interfaces
{
	public interface IExpression
	{
		bool CompileValue(ICompileContext context, out Cell value);
		ICompiledExpression CompileExpression(ICompileContext context);
		IToken FirstToken { get; }
	}
}
