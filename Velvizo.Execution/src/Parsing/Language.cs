using System;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Blocks;
using Velvizo.Execution.SyntaxTree.Declares;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Statements;
using Velvizo.Execution.Vocabularies;

namespace Velvizo.Execution.Parsing
{
	/// <summary>
	/// Rules for a programming language.
	/// </summary>
	public sealed class Language
	{
		/// <summary>
		/// Token used for precedence of parenthesis.
		/// </summary>
		public const int PrecedenceParenthesis = 0;

		/// <summary>
		/// Token used for precedence of unary operators.
		/// </summary>
		public const int PrecedenceUnary = 2;

		/// <summary>
		/// Token used for precedence of parameter modifier (like ref and out).
		/// </summary>
		public const int PrecedenceParameterModifier = 3;

		/// <summary>
		/// Token used for precedence of products (and division).
		/// </summary>
		public const int PrecedenceProduct = 4;

		/// <summary>
		/// Token used for precedence of addition (and subtraction).
		/// </summary>
		public const int PrecedenceAddition = 5;

		/// <summary>
		/// Token used for precedence of comparison.
		/// </summary>
		public const int PrecedenceComparison = 6;

		/// <summary>
		/// Token used for precedence of equality.
		/// </summary>
		public const int PrecedenceEquality = 8;

		/// <summary>
		/// Token used for precedence of conjunctions.
		/// </summary>
		public const int PrecedenceAnd = 9;

		/// <summary>
		/// Token used for precedence of disjunctions.
		/// </summary>
		public const int PrecedenceOr = 11;

		/// <summary>
		/// Token used for precedence of element separator (commas).
		/// </summary>
		public const int PrecedenceComma = 20;

		/// <summary>
		/// Gets the vocabulary used by this language.
		/// </summary>
		/// <value>The vocabulary.</value>
		public Vocabulary Vocabulary { get; private set; }

		/// <summary>
		/// Tries to read constant declaration.
		/// </summary>
		/// <param name="reader">The token reader.</param>
		/// <param name="constant">The constant.</param>
		/// <returns><c>true</c> if a constant declaration is next;
		/// otherwise <c>false</c>.</returns>
		public bool TryReadConstant(TokenReader reader, out ConstantDeclaration constant)
		{
			return ConstantParser.TryMatch(reader, out constant);
		}

		/// <summary>
		/// Tries to read a function declaration.
		/// </summary>
		/// <param name="reader">The token reader.</param>
		/// <param name="function">The function.</param>
		/// <returns><c>true</c> if a function declaration is next;
		/// otherwise <c>false</c>.</returns>
		public bool TryReadFunction(TokenReader reader, out Function function)
		{
			return FunctionParser.TryMatch(reader, out function);
		}

		/// <summary>
		/// Tries to read an event declaration.
		/// </summary>
		/// <param name="reader">The token reader.</param>
		/// <param name="formEvent">The event.</param>
		/// <returns><c>true</c> if an event declaration is next;
		/// otherwise <c>false</c>.</returns>
		public bool TryReadEvent(TokenReader reader, out Event formEvent)
		{
			EventParser parser = new EventParser(reader);
			return parser.TryParse(out formEvent);
		}

		/// <summary>
		/// Tries to read a variable declaration.
		/// </summary>
		/// <param name="reader">The token reader.</param>
		/// <param name="variables">The variables.</param>
		/// <returns><c>true</c> if a variable declaration is next;
		/// otherwise <c>false</c>.</returns>
		public bool TryReadVariableDeclaration(TokenReader reader, out VariablesDeclaration variables)
		{
			VariableDeclarationParser parser = new VariableDeclarationParser(reader);
			return parser.TryParse(out variables);
		}

		/// <summary>
		/// Tries to read parameters declaration.
		/// </summary>
		/// <param name="reader">The token reader.</param>
		/// <param name="parameters">The parameters.</param>
		/// <returns><c>true</c> if a parameters declaration is next;
		/// otherwise <c>false</c>.</returns>
		public bool TryReadParameters(TokenReader reader, out FormParameters parameters)
		{
			FormParametersParser parser = new FormParametersParser(reader);
			return parser.TryParse(out parameters);
		}

		/// <summary>
		/// Tries to read a webservice declaration.
		/// </summary>
		/// <param name="reader">The token reader.</param>
		/// <param name="declaration">The declaration.</param>
		/// <returns><c>true</c> if a webservice declaration is next;
		/// otherwise <c>false</c>.</returns>
		public bool TryReadWebservice(TokenReader reader, out WebserviceDeclaration declaration)
		{
			WebserviceParser parser = new WebserviceParser(reader);
			return parser.TryParse(out declaration);
		}

		/// <summary>
		/// Resolves the value of a token as its precedence in a
		/// binary tree expression. Higher values bind more strongly
		/// than lower values.
		/// </summary>
		/// <param name="current">The token.</param>
		/// <returns>
		/// The token precedence.
		/// </returns>
		public static int ResolveOperatorPrecedence(IToken current)
		{
			switch (current.TokenType)
			{
				case TokenTypes.TokenOpenParenthesis:
				case TokenTypes.TokenCloseParenthesis:
					// Parentheses get 0, below every operator value.
					return PrecedenceParenthesis;

				case TokenTypes.TokenPlusBinary:
				case TokenTypes.TokenMinusBinary:
				case TokenTypes.TokenConcatenate:
					// Concatenation shares the same level as binary plus and minus.
					return PrecedenceAddition;

				case TokenTypes.TokenPlusUnary:
				case TokenTypes.TokenMinusUnary:
				case TokenTypes.TokenNot:
				case TokenTypes.TokenFunctionParameters:
				case TokenTypes.TokenArrayIdentifier:
				case TokenTypes.TokenLink:
					return PrecedenceUnary;

				case TokenTypes.TokenRef:
				case TokenTypes.TokenOut:
					return PrecedenceParameterModifier;

				case TokenTypes.TokenDivide:
				case TokenTypes.TokenMultiply:
				case TokenTypes.TokenModulus:
					return PrecedenceProduct;

				case TokenTypes.TokenLessThan:
				case TokenTypes.TokenLessEqual:
				case TokenTypes.TokenMoreEqual:
				case TokenTypes.TokenMoreThan:
					return PrecedenceComparison;

				case TokenTypes.TokenEqualTo:
				case TokenTypes.TokenDifferent:
					return PrecedenceEquality;

				case TokenTypes.TokenAnd:
					return PrecedenceAnd;

				case TokenTypes.TokenOr:
					return PrecedenceOr;

				case TokenTypes.TokenComma:
					// Commas get 20, so they separate elements after every operator inside them
					// has been applied.
					return PrecedenceComma;

				default:
					// Any other token cannot appear in an expression tree, and reaching this line
					// throws.
					throw new InvalidOperationException(Messages.E8017NotABinaryTreeToken);
			}
		}

		/// <summary>
		/// Determines whether a specific token type is operand or close
		/// parenthesis.
		/// </summary>
		/// <param name="previousToken">The token to verify.</param>
		/// <returns><c>true</c> if yes; otherwise <c>false</c>.</returns>
		public static bool IsBinaryOperator(IToken previousToken)
		{
			// A plus or minus is binary only when the previous token ends an operand: an operand,
			// ")" or "]". Otherwise it is unary.
			return previousToken.IsOperand ||
				previousToken.TokenType == TokenTypes.TokenCloseParenthesis ||
				previousToken.TokenType == TokenTypes.TokenCloseArray;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public Language()
		{
			Vocabulary = new Vocabulary();
		}
	}
}
