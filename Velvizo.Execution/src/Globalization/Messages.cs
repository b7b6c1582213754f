/*
 * Runtime error formats whose placeholders string.Format fills, e.g. 2 and 3 give "The component
 * takes 2 parameters but was passed 3."
 */
namespace Velvizo.Execution.Globalization
{
	/// <summary>
	/// Runtime error messages.
	/// </summary>
	internal static class Messages
	{
		public const string ElementNotFoundException = "Element not found: {0}.";
		public const string ModuleNotFound = "Module not found: {0}.";

		public static class Default
		{
			public const string ComponentPassedWrongNumberOfParameters = "The component takes {0} parameters but was passed {1}.";
		}
	}
}
