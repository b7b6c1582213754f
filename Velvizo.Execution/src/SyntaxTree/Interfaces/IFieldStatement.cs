/*
 * Statement tied to a table identifier and a cursor name, with nested child statements and a
 * closing token.
 */
using Velvizo.Execution.Lexing;
using System.Collections.Generic;

namespace Velvizo.Execution.SyntaxTree.Interfaces
{
	public interface IFieldStatement: IStatement
	{
		string TableIdentifier { get; }
		string CursorName { get; }
		IToken ClosingToken { get; }
		IEnumerable<IStatement> ChildStatements { get;  }
	}
}
