/*
 * Holds shared key names, prefixes and fixed English error messages as constants, plus the
 * invariant culture for formatting.
 */
namespace Velvizo.Execution.Compiling.Deployment.Common
{
	/// <summary>
	/// Shared key names; changing one changes every producer and reader of that key together.
	/// </summary>
	public static class Constants
	{
		/// <summary>
		/// Const values are copied into callers at build time, so changing one requires rebuilding
		/// every assembly that reads it.
		/// </summary>
		public const string LabelId = "id";
		public const string LabelError = "error";
		public const string LabelErrorMessage = "errorMsg";

		/// <summary>
		/// Both this and LocalPackIdentifier are "$", and "$$" starts with "$", so a prefix test
		/// for "$" also matches CrossPackIdentifier.
		/// </summary>
		public const string InternalVariablePrefix = "$";
		public const string CrossPackIdentifier = "$$";
		public const string LocalPackIdentifier = "$";
		/// <summary>
		/// Static readonly because a CultureInfo cannot be const; invariant so formatted values
		/// ignore the machine locale.
		/// </summary>
		public static readonly System.Globalization.CultureInfo Culture = System.Globalization.CultureInfo.InvariantCulture;
		public const string ParameterToken = "token";
		public const string Param_Value = "value";
		public const string GtInstancePrefix = "gt";
		public const string ObfuscationFeature = "all";
		public const string StyleAttribute = "1";

		/// <summary>
		/// These messages are literal English rather than resource lookups, so they are not
		/// localized.
		/// </summary>
		public const string Errors_BadHandlerSignature = "The handler must take two ref parameters and return no value.";
		public const string Errors_ComponentCannotBeEvaluated = "The component cannot be evaluated at compile time.";
		public const string Errors_DuplicateOption = "This option is repeated.";
		public const string Errors_ExpectedIdentifier = "Expecting an identifier.";
		public const string Errors_ExpectedReference = "Expecting a variable reference.";
		public const string Errors_HandlerFunctionNotFoundOrNotLocal = "The handler function is not found or is not local.";
		public const string Errors_TableNotDefined = "The table is not defined.";
		public const string Errors_VariableNotDeclared = "The variable is not declared.";
		public const string Errors_WsBadMethod = "Invalid web service method.";
		public const string Errors_WsDuplicate = "The function is already a web service.";
		public const string Errors_WsInternalName = "An internal function cannot be a web service.";
		public const string Errors_WsValueCannotBeEvaluated = "The web service method cannot be evaluated at compile time.";
	}
}
