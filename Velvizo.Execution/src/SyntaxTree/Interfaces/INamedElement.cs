/*
 * Named syntax element with its identifier and first token.
 */
using Velvizo.Execution.Lexing;

namespace Velvizo.Execution.SyntaxTree.Interfaces
{
	public interface INamedElement
	{
		string Identifier { get; }
		IToken FirstToken { get; }
	}
}
