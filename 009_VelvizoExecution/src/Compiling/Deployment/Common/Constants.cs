namespace Velvizo.Execution.Compiling.Deployment.Common
{
	/// <summary>
	/// Shared key names; changing one changes every producer and reader of that key together.
	/// </summary>
	public static class Constants
	{
		public const string LabelId = "id";
		public const string LabelError = "error";
		public const string LabelErrorMessage = "errorMsg";
	}
}
