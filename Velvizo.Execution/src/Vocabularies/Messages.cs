/*
 * Fixed parser message texts with no placeholders, so callers use them as they stand, without
 * string.Format.
 */
namespace Velvizo.Execution.Vocabularies
{
	/// <summary>
	/// Parser error messages.
	/// </summary>
	internal static class Messages
	{
		public const string E7002ExpectingOpenParenthesis = "Expecting '('.";
		/// <summary>
		/// Same text as ExecutionMessages.X0236 in Velvizo.Execution.
		/// </summary>
		public const string E7003ExpectingCloseParenthesis = "Expecting ')'.";
		public const string E7004ExpectingTableName = "Expecting a table name.";
		public const string E7050ExpectingParameterName = "Expecting a parameter name.";
		/// <summary>
		/// Same text as ExecutionMessages.X0433.
		/// </summary>
		public const string E7088ExpectingVariableName = "Expecting a variable name.";
		public const string E8001ExpectingComma = "Expecting ','.";
		public const string E8004ExpectingIfWord = "Expecting 'if'.";
		public const string E8005ExpectingForWord = "Expecting 'for'.";
		public const string E8007ExpectingSemicolon = "Expecting ';'.";
		/// <summary>
		/// E8009 covers a foreach source that is a function call, while E8010 covers a source that
		/// is neither a table nor an array.
		/// </summary>
		public const string E8009FunctionNameCall = "A function call cannot be iterated; expecting an array.";
		public const string E8010ForMustHaveTableOrArray = "foreach must name a table or an array.";
		public const string E8011ExpectingIn = "Expecting 'in'.";
		public const string E8012ExpectingElse = "Expecting 'else'.";
		public const string E8017NotABinaryTreeToken = "This token cannot appear in an expression tree.";
	}
}
