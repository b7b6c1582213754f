/*
 * Gathers parser and compiler message texts as constants in static classes; the texts with {0} or
 * {1} are composite formats that the Inject extension on Sentences fills. Because Inject extends
 * any string, a caller can write Resources.UnknownIdentifier.Inject(name) for any of these
 * constants. Texts with no placeholder are used as they stand.
 */
namespace Velvizo.Execution
{
	/// <summary>
	/// Parser error messages (keyword and punctuation expectations).
	/// </summary>
	internal static class ExecutionMessages
	{
		/// <summary>
		/// X0236 has the same text as Vocabularies.Messages.E7003ExpectingCloseParenthesis.
		/// </summary>
		public const string X0236 = "Expecting ')'.";
		public const string X0431 = "Expecting 'var'.";
		public const string X0433 = "Expecting a variable name.";
		public const string X0445 = "Expecting 'while'.";
		public const string X0466 = "Expecting 'webservice'.";
		public const string X0467 = "Expecting a function name.";
	}

	/// <summary>
	/// Compiler error messages.
	/// </summary>
	internal static class Resources
	{
		/// <summary>
		/// BaseView holds a bare word rather than a message, and it has no placeholder.
		/// </summary>
		public const string BaseView = "BASE";
		public const string CannotSetValueKeyFromInstruction = "The value key cannot be set by an instruction.";
		public const string CannotSubscript = "This expression cannot be subscripted.";
		public const string ErrorDuplicateMemberName = "A member with this name is already declared.";
		/// <summary>
		/// Two placeholders: with 2 and 3 this reads "Expected 2 parameters but found 3."
		/// </summary>
		public const string ErrorParameterCount = "Expected {0} parameters but found {1}.";
		public const string ExpectedParameters = "Expected {0} parameters.";
		public const string FieldNamedNotRecognizedOn1 = "Field '{0}' not recognized.";
		public const string ForeignKeyNamedNotRecognized1 = "Foreign key '{0}' not recognized.";
		public const string FormParameters = "The main form cannot take parameters.";
		public const string HtmlAttributeNameNotRecognized1 = "HTML attribute '{0}' not recognized.";
		public const string IdentifierAsExpressionNotRecognized = "This identifier is not recognized as an expression.";
		public const string IdentifierNameNotRecognized1 = "Identifier '{0}' not recognized.";
		public const string InvalidTable = "Invalid table.";
		public const string ParameterSenseMismatch = "A parameter's sense (in, ref, out) does not match the declaration.";
		public const string PrivateCallNotAllowed = "A private function cannot be called from another module.";
		public const string RepeatedElementId = "Element id '{0}' is repeated.";
		public const string RoutineNotTakeParameters = "This routine takes no parameters.";
		public const string UnabledSupportForElement = "Element <{0}> is not supported.";
		public const string UndeclaredEvent1 = "Event '{0}' is not declared.";
		public const string UndeclaredVariableFormat = "Variable '{0}' is not declared.";
		public const string UnknownElementIdOnAccept = "The accept button names an unknown element id.";
		public const string UnknownFormEvent = "Unknown form event.";
		public const string UnknownIdentifier = "Unknown identifier '{0}'.";
	}

	internal static class Texts
	{
		/// <summary>
		/// Unlike Resources.ParameterSenseMismatch, this text takes the expected sense as {0} and
		/// the found sense as {1}.
		/// </summary>
		public const string ParameterSenseMismatch = "Expected a parameter of sense {0} but found {1}.";
	}

	internal static class Sentences
	{
		/// <summary>
		/// With "Name" as its argument this reads "Name cannot be null or empty."
		/// </summary>
		public const string CannotBeNullOrEmpty = "{0} cannot be null or empty.";

		/// <summary>
		/// Inject calls string.Format with the current culture; a format with more placeholders
		/// than arguments throws FormatException, and extra arguments are ignored.
		/// </summary>
		public static string Inject(this string format, params object[] args) => string.Format(format, args);
	}

	internal static class Labels
	{
		public const string URL = "URL";
	}
}
