/*
 * Parses a var declaration of one or more comma-separated identifiers ending in a semicolon, so
 * `var a, b;` yields two entries. TryParse fills in the statement as it goes and signals failure
 * only through its return value, while Match turns that failure into null.
 */
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.SyntaxTree.Statements;

namespace Velvizo.Execution.Parsing
{
	internal sealed class VariableDeclarationParser
	{
		private readonly TokenReader _reader;
		public VariableDeclarationParser(TokenReader reader)
		{
			_reader=reader;
		}
		public bool TryParse(out VariablesDeclaration statement)
		{
			bool error=false;
			statement=new VariablesDeclaration {
				FirstToken=_reader.GetToken(0),
			};
			ParseTools.ParseType(_reader,ref error,TokenTypes.TokenVar,ExecutionMessages.X0431);
			MatchNextVariable(statement,ref error);
			// The loop stops at the first error, so later names are left unread, but the semicolon
			// check still runs.
			while(!error && IsVariableNext()) {
				ParseTools.ParseAny(_reader,ref error);  //ignore comma
				MatchNextVariable(statement,ref error);
			}
			ParseTools.ParseSemicolon(_reader,ref error);
			return !error;
		}
		
		public IStatement Match()
		{
			if(TryParse(out VariablesDeclaration statement)) return statement;
			return null;
		}

		private bool IsVariableNext()
		{
			return _reader.GetToken(0).TokenType==TokenTypes.TokenComma;
		}
		
		private void MatchNextVariable(
			VariablesDeclaration statement,ref bool error
		)
		{
			// The token is captured before ParseType consumes it, so an entry is added even when
			// the identifier check fails.
			var variableToken=_reader.GetToken(0);
			ParseTools.ParseType(_reader,ref error,TokenTypes.TokenOperandIdentifier,ExecutionMessages.X0433);
			statement.Variables.Add(new VariablesDeclaration.VariableEntry 
				{
					TokenName=variableToken,
					VariableName=variableToken.Text
				}
			);
		}
	}
}
