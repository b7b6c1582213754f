/*
 * Turns a list of tokens already in postfix order into one expression tree, using a stack of
 * partial trees. Each operand token pushes a leaf node. Each operator token pops the values it
 * needs and pushes the combined node. Commas fold values into a ParameterList, which a function or
 * array token later unpacks into a FunctionCall's parameters. Calculate stops at the first token
 * that cannot be applied and returns null unless exactly one tree is left.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Extensibility.Operation;
using Velvizo.Execution.SyntaxTree.Intermediate;

namespace Velvizo.Execution.Parsing
{

	/// <summary>
	/// This class does the work of an expression calculator. You give it an expression in
	/// postfix, and then perform operations, until having one expression tree representing
	/// the given entry expression.
	/// </summary>
	internal sealed class ExpressionCalculator
	{

		/// <summary>
		/// The caller's list is stored by reference and read in index order by Calculate.
		/// </summary>
		private readonly List<IToken> _postfix;
		/// <summary>
		/// Holds the subtrees built so far; the top is the most recently completed operand.
		/// </summary>
		private readonly Stack<IExpression> _stack;


		// Initialize the calculator
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ExpressionCalculator(List<IToken> postfix)
		{
			_postfix = postfix;
			_stack = new Stack<IExpression>();
		}


		// Calculate expression
		[MethodImpl(MethodImplOptions.NoInlining)]
		public IExpression Calculate()
		{
			var i = 0;
			// This flag stays true while every token succeeds, and the loop stops at the first
			// false.
			var error = true;

			for (; error && (i < _postfix.Count); i++)
			{
				var token = _postfix[i];
				error = ProcessToken(token);
			}

			// If the opperation was correct and the stack holds a single value,
			// then extract that value and return it. Otherwise, an operation
			// failed or there was a stack misalignment. Return null
			IExpression result = null;
			// For "a b +", a and b are pushed, then + pops b and a and pushes a BinaryMath,
			// leaving one item to return. For "a b" with no operator, two items remain and the
			// result is null.
			if (error && (_stack.Count == 1))
				result = _stack.Pop();
			return result;
		}


		// Perform operations using a postfix
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ProcessToken(IToken token)
		{
			// TokenArrayIdentifier appears in both switches below; the token's IsOperand value
			// decides whether it becomes a leaf or consumes the value on the stack.
			if (token.IsOperand)
			{
				_stack.Push(GetOperandExpression(token));
				return true;
			}

			return CalculateAndPush(token);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private IExpression GetOperandExpression(IToken operandToken)
		{
			switch (operandToken.TokenType)
			{
				case TokenTypes.TokenLiteralNumber:
				case TokenTypes.TokenLiteralString:
					var value = ConstantParser.GetLiteralValue(operandToken);
					return new ConstantLiteral(operandToken, value);

				case TokenTypes.TokenOperandIdentifier:
					return new SingleIdentifier(operandToken);

				case TokenTypes.TokenFunctionNoParameters:
					return new FunctionCall(operandToken);

				case TokenTypes.TokenArrayIdentifier:
					return new FunctionCall(operandToken) { IsArray = true };

				case TokenTypes.TokenTrue:
					// The boolean goes through bool? so it can be converted to a Cell.
					return new ConstantLiteral(operandToken, (Cell)(bool?)true);

				case TokenTypes.TokenFalse:
					return new ConstantLiteral(operandToken, (Cell)(bool?)false);

				case TokenTypes.TokenNull:
					return new ConstantLiteral(operandToken, null);

				default:
					// Unknown operand kinds throw instead of returning false, so the exception
					// reaches Calculate's caller rather than producing a null result.
					throw new System.NotImplementedException();
			}
		}

		// Calculate an operand and left it kept on the stack
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool CalculateAndPush(IToken operatorToken)
		{
			switch (operatorToken.TokenType)
			{
				case TokenTypes.TokenPlusBinary:
					return ProcessBinaryMath(operatorToken, BinaryMathOperation.Sum);

				case TokenTypes.TokenMinusBinary:
					return ProcessBinaryMath(operatorToken, BinaryMathOperation.Subtract);

				case TokenTypes.TokenMultiply:
					return ProcessBinaryMath(operatorToken, BinaryMathOperation.Multiply);

				case TokenTypes.TokenDivide:
					return ProcessBinaryMath(operatorToken, BinaryMathOperation.Divide);

				case TokenTypes.TokenModulus:
					return ProcessBinaryMath(operatorToken, BinaryMathOperation.Modulus);

				case TokenTypes.TokenFunctionParameters:
				// A link token builds the same non-array FunctionCall as a function with
				// parameters.
				case TokenTypes.TokenLink:
					return ProcessFunctionParameters(operatorToken, false);

				case TokenTypes.TokenArrayIdentifier:
					return ProcessFunctionParameters(operatorToken, true);

				case TokenTypes.TokenComma:
					return ProcessComma();

				case TokenTypes.TokenAnd:
					return ProcessLogicalAnd(operatorToken);

				case TokenTypes.TokenOr:
					return ProcessLogicalOr(operatorToken);

				case TokenTypes.TokenMinusUnary:
					return ProcessNegative(operatorToken);

				case TokenTypes.TokenPlusUnary:
					return ProcessPositive(operatorToken);

				case TokenTypes.TokenLessThan:
					return ProcessComparison(new ComparisonLessThan(), operatorToken);

				case TokenTypes.TokenLessEqual:
					return ProcessComparison(new ComparisonLessEqual(), operatorToken);

				case TokenTypes.TokenEqualTo:
					return ProcessComparison(new ComparisonEqual(), operatorToken);

				case TokenTypes.TokenMoreEqual:
					return ProcessComparison(new ComparisonEqualMore(), operatorToken);

				case TokenTypes.TokenMoreThan:
					return ProcessComparison(new ComparisonMore(), operatorToken);

				case TokenTypes.TokenDifferent:
					return ProcessComparison(new ComparisonDifferent(), operatorToken);

				case TokenTypes.TokenRef:
					return ProcessParameterSense(operatorToken, ParameterSense.ParameterRef);

				case TokenTypes.TokenOut:
					return ProcessParameterSense(operatorToken, ParameterSense.ParameterOut);

				case TokenTypes.TokenConcatenate:
					return ProcessConcatenate(operatorToken);

				case TokenTypes.TokenNot:
					return ProcessLogicalNot(operatorToken);

				default:
					throw new System.NotImplementedException();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ProcessBinaryMath(IToken token, BinaryMathOperation operation)
		{
			// Too few values ends the calculation, and Calculate then returns null.
			if (_stack.Count < 2) return false;

			// The top of the stack is the right operand. For "a b -", operand is b and go is a,
			// which gives a - b.
			var operand = _stack.Pop();
			var go = _stack.Pop();

			var binaryMath = new BinaryMath
			{
				FirstToken = token,
				LeftSide = go,
				RightSide = operand,
				Operator = operation
			};
			_stack.Push(binaryMath);

			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ProcessConcatenate(IToken token)
		{
			if (_stack.Count < 2) return false;

			var operand = _stack.Pop();
			var go = _stack.Pop();

			var concatenation = new Concatenation(token)
			{
				LeftSide = go,
				RightSide = operand
			};
			_stack.Push(concatenation);

			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ProcessLogicalAnd(IToken token)
		{
			if (_stack.Count < 2) return false;

			// Object initializers run in textual order, so RightSide pops the top value before
			// LeftSide pops the one below it.
			var operand = new LogicalAnd(token)
			{
				RightSide = _stack.Pop(),
				LeftSide = _stack.Pop()
			};
			_stack.Push(operand);

			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ProcessComma()
		{
			if (_stack.Count < 2) return false;

			var itemb = _stack.Pop();
			var itema = _stack.Pop();

			// The checks run in a fixed order. When the right item is already a list, the left
			// item is appended after its entries. Otherwise, a left-hand list gets the right item
			// appended. Two plain values start a new list.
			switch (itemb)
			{
				case ParameterList valueb:
					PushNewParameter(valueb, itema);
					break;

				default:
					switch (itema)
					{
						case ParameterList valuea:
							PushNewParameter(valuea, itemb);
							break;

						default:
							// For "a b , c ,", the first comma makes the list [a, b]; the second
							// finds that list as itema and appends c, giving [a, b, c].
							PushParameterPair(itema, itemb);
							break;
					}
					break;
			}

			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PushParameterPair(IExpression param1, IExpression param2)
		{
			// The list's FirstToken comes from its first parameter.
			var bag = new ParameterList(param1.FirstToken);
			bag.Parameters.Add(param1);

			PushNewParameter(bag, param2);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PushNewParameter(ParameterList bag, IExpression newParameter)
		{
			bag.Parameters.Add(newParameter);

			_stack.Push(bag);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ProcessFunctionParameters(IToken token, bool isArray)
		{
			// At least one value is required here; an empty call is expected to come in as a
			// parameterless operand token.
			if (_stack.Count < 1) return false;

			var operand = _stack.Pop();

			switch (operand)
			{
				// A list built by commas supplies every argument, in its stored order.
				case ParameterList list:
					// f ( a, b )
					var function = new FunctionCall(token) { IsArray = isArray };
					function.Parameters.AddRange(list.Parameters);
					_stack.Push(function);
					break;

				// A nested call becomes the single argument, which gives the same result as the
				// default branch.
				case FunctionCall value:
					// f ( g() )
					var parentFunction = new FunctionCall(token) { IsArray = isArray };
					parentFunction.Parameters.Add(value);
					_stack.Push(parentFunction);
					break;

				default:
					// f ( a )
					PushUnaryFunction(token, operand, isArray);
					break;
			}

			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PushUnaryFunction(IToken token, IExpression parameter, bool isArray)
		{
			var function = new FunctionCall(token) { IsArray = isArray };
			function.Parameters.Add(parameter);

			_stack.Push(function);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ProcessLogicalOr(IToken token)
		{
			if (_stack.Count < 2) return false;

			var operand = new LogicalOr(token)
			{
				RightSide = _stack.Pop(),
				LeftSide = _stack.Pop()
			};
			_stack.Push(operand);

			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ProcessLogicalNot(IToken token)
		{
			if (_stack.Count < 1) return false;

			var operand = new UnaryLogicalNot(token)
			{
				Operand = _stack.Pop()
			};
			_stack.Push(operand);

			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ProcessParameterSense(IToken token, ParameterSense sense)
		{
			if (_stack.Count >= 1)
			{
				// Only a bare identifier can take ref or out. Any other value has already been
				// popped when false is returned, and the calculation then ends.
				var value = _stack.Pop() as SingleIdentifier;
				if (value != null)
				{
					var parameter = new RefOutParameter
					{
						FirstToken = token,
						NameToken = value.FirstToken,
						Sense = sense
					};
					_stack.Push(parameter);

					return true;
				}
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ProcessNegative(IToken token)
		{
			if (_stack.Count < 1) return false;

			var operand = new UnaryNegative(token)
			{
				Operand = _stack.Pop()
			};
			_stack.Push(operand);

			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ProcessPositive(IToken token)
		{
			if (_stack.Count < 1) return false;

			var operand = new UnaryPositive(token)
			{
				Operand = _stack.Pop()
			};
			_stack.Push(operand);

			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ProcessComparison(BinaryComparison operand, IToken token)
		{
			if (_stack.Count < 2) return false;

			// CalculateAndPush creates a new comparison instance for each operator token, so
			// filling it in here never changes a node already on the stack.
			operand.FirstToken = token;
			operand.RightSide = _stack.Pop();
			operand.LeftSide = _stack.Pop();

			_stack.Push(operand);

			return true;
		}
	}
}
