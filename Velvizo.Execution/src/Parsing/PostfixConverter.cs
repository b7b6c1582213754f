/*
 * Converts the infix expression at the reader's current position into a list of tokens in postfix
 * order, using a shunting-yard algorithm. GetPostfix keeps asking NextTokenBelongsHere whether the
 * current token is still part of the expression, hands each such token to ProcessToken and
 * advances. At the end it flushes any operators still stacked. Operands go straight to the output,
 * while operators wait on a stack of cells that hold their precedence, and a separate stack of
 * bracket kinds decides where the expression ends. A smaller precedence number binds tighter.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Velvizo.Execution.Lexing;

namespace Velvizo.Execution.Parsing
{
	/// <summary>
	/// http://en.wikipedia.org/wiki/Reverse_Polish_notation
	/// The structure of the grammar is as follows:
	///
	/// logic_expression
	///		: Comparision_expression
	///		| Logic_expression, LogicalOperator, Comparision_expression
	///
	/// comparison_expression
	///     : Shift_expression
	///     | Comparison_expression, ComparisonOperator, Shift_expression
	///
	/// shift_expression
	///     : Arith_expression
	///     | Shift_expression, ShiftOperator, Arith_ expression
	///
	/// arith_expression
	///     : Term
	///     | Arith_expression, AdditiveOp, Term;
	///
	/// term
	///     : Factor
	///     | Term, MultiplicativeOp, Factor;
	/// 
	/// factor
	/// 	: Number
	///		| Identifier
	///		| KeyConstant
	///     | '(' Logic_expression ')'
	/// </summary>
	public sealed class PostfixConverter
	{
		public PostfixConverter(TokenReader reader)
		{
			_reader = reader;
			_postfix = new List<IToken>();
			_stack = new Stack<StackCell>();
			_parentheses = new Stack<ParenthesisType>();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<IToken> GetPostfix()
		{
			var ok = true;

			IToken lastToken = null;
			var token = _reader.GetToken(0);

			while (ok && NextTokenBelongsHere())
			{
				var nextToken = _reader.GetToken(0);
				// lastToken is the token processed in the previous round; ProcessToken uses it to
				// check that '[' follows an array identifier.
				ok = ProcessToken(nextToken, lastToken);

				if (ok)
				{
					_reader.Advance();
					lastToken = token;
					token = _reader.GetToken(0);
				}
			}

			FlushRemainingStack(ref ok);
			
			return _postfix;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool NextTokenBelongsHere()
		{
			// Tracks bracket nesting as a side effect. A closing bracket or comma with no open
			// bracket ends the expression, so if a caller has consumed '(' itself and converts "a
			// + 1, b)", conversion stops at the comma, which is left for the caller.
			switch (_reader.GetToken(0).TokenType)
			{
				case TokenTypes.TokenOpenParenthesis:
					_parentheses.Push(ParenthesisType.FunctionParenthesis);
					return true;

				case TokenTypes.TokenOpenArray:
					_parentheses.Push(ParenthesisType.ArrayParenthesis);
					return true;

				case TokenTypes.TokenCloseParenthesis:
					return CheckOpenParenthesis(ParenthesisType.FunctionParenthesis);

				case TokenTypes.TokenCloseArray:
					return CheckOpenParenthesis(ParenthesisType.ArrayParenthesis);

				case TokenTypes.TokenComma:
					return _parentheses.Count > 0;

				default:
					return _reader.GetToken(0).IsExpressionToken;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool CheckOpenParenthesis(ParenthesisType expected)
		{
			// Pops even on a mismatch, so a ']' that meets an open '(' ends the expression and
			// that entry is dropped.
			return _parentheses.Count > 0 && _parentheses.Pop() == expected;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void FlushRemainingStack(ref bool ok)
		{
			// Closing tokens are never pushed, so a bracket found here is an opener that was never
			// closed, as in "(a + b".
			while (ok && _stack.Count > 0)
			{
				var token = _stack.Pop().Token;

				if (IsParenthesis(token))
				{
					ok = false;
					AddUnbalancedParenthesisError(token);
				}
				else
				{
					Output(token);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddUnbalancedParenthesisError(IToken token)
		{
			_reader.Errors.Add(token, "Not well balanced parenthesis");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsParenthesis(IToken token)
		{
			var type = token.TokenType;

			return type == TokenTypes.TokenOpenParenthesis || type == TokenTypes.TokenCloseParenthesis || type == TokenTypes.TokenOpenArray || type == TokenTypes.TokenCloseArray;
		}

		/// <summary>
		/// uses a stack to push operators which have precedence over those found later
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ProcessToken(IToken token, IToken previousToken)
		{
			if (token.IsOperand)
			{
				Output(token);
			}
			else if (token.TokenType == TokenTypes.TokenOpenParenthesis)
			{
				PushToken(token, 0);
			}
			else if (token.TokenType == TokenTypes.TokenOpenArray)
			{
				// '[' is only valid straight after an array identifier, as in "a[i]"; otherwise
				// the conversion fails.
				if (previousToken != null && previousToken.TokenType == TokenTypes.TokenArrayIdentifier)
				{
					PushToken(token, 0);
				}
				else
				{
					_reader.Errors.Add(token, "Array identifier expected before '[' ");
					return false;
				}
			}
			else if (token.TokenType == TokenTypes.TokenCloseParenthesis)
			{
				if (!ProcessCloseParenthesis(token))
				{
					return false;
				}
			}
			else if (token.TokenType == TokenTypes.TokenCloseArray)
			{
				if (!ProcessCloseArray(token))
				{
					return false;
				}
			}
			else if (_stack.Count == 0 || _stack.Peek().Token.TokenType == TokenTypes.TokenOpenParenthesis || _stack.Peek().Token.TokenType == TokenTypes.TokenOpenArray)
			{
				var precedence = Language.ResolveOperatorPrecedence(token);
				PushToken(token, precedence);
			}
			else
			{
				if (IncomingHasHigherPrecedence(token, out var precedence))
				{
					PushToken(token, precedence);
				}
				else if (precedence == _stack.Peek().Precedence)
				{
					if (AssociationLeftToRight(precedence))
					{
						Output(_stack.Pop().Token);
					}

					PushToken(token, precedence);
				}
				else
				{
					// The incoming operator binds looser, so the stacked one is output and the
					// same token is tried again against the new top, repeating until it can be
					// pushed.
					Output(_stack.Pop().Token);
					ProcessToken(token, previousToken);
				}
			}

			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool AssociationLeftToRight(int precedence)
		{
			return (precedence < 2 || precedence > 3);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ProcessCloseParenthesis(IToken token)
		{
			return ProcessCloseGeneric(token, TokenTypes.TokenOpenParenthesis);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ProcessCloseArray(IToken token)
		{
			return ProcessCloseGeneric(token, TokenTypes.TokenOpenArray);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ProcessCloseGeneric(IToken token, TokenTypes expectedOpen)
		{
			var found = false;

			// Operators inside the brackets are output until the matching opener is popped and
			// discarded; running out of stack means the close has no partner.
			while (!found && _stack.Count > 0)
			{
				found = PopUntilLeftParenthesisFound(expectedOpen);
			}

			if (!found)
			{
				AddUnbalancedParenthesisError(token);
				return false;
			}

			PopFunctionIdentifierIfAvailable();
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool PopUntilLeftParenthesisFound(TokenTypes expectedOpen)
		{
			var currentToken = _stack.Pop().Token;

			if (currentToken.TokenType == expectedOpen)
			{
				return true;
			}

			Output(currentToken);
			return false;
		}

		/// <summary>
		/// After a bracket pair closes, a function or array name waiting just beneath it is output,
		/// so it follows its arguments.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PopFunctionIdentifierIfAvailable()
		{
			if (_stack.Count > 0)
			{
				var type = _stack.Peek().Token.TokenType;

				if (type == TokenTypes.TokenArrayIdentifier || type == TokenTypes.TokenFunctionParameters)
				{
					var function = _stack.Pop().Token;
					Output(function);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Output(IToken token)
		{
			_postfix.Add(token);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IncomingHasHigherPrecedence(IToken token, out int precedence)
		{
			precedence = Language.ResolveOperatorPrecedence(token);
			return precedence < _stack.Peek().Precedence;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PushToken(IToken token, int precedence)
		{
			var cell = new StackCell {Token = token, Precedence = precedence};
			_stack.Push(cell);
		}

		/// <summary>
		/// Data structure to hold stuff on the stack
		/// </summary>
		internal class StackCell
		{
			public IToken Token { get; set; }
			public int Precedence { get; set; }

			[MethodImpl(MethodImplOptions.NoInlining)]
			public override string ToString()
			{
				return "Token: " + Token + ", Precedence: " + Precedence;
			}
		}

		/// <summary>
		/// Indicates the opening parenthesis
		/// </summary>
		private enum ParenthesisType
		{
			FunctionParenthesis,
			ArrayParenthesis
		}

		#region Private

		private readonly TokenReader _reader;
		private readonly List<IToken> _postfix;
		private readonly Stack<StackCell> _stack;
		/// <summary>
		/// Records which kind of bracket was opened, so ')' only matches '(' and ']' only matches
		/// '['.
		/// </summary>
		private readonly Stack<ParenthesisType> _parentheses;

		#endregion
	}
}
