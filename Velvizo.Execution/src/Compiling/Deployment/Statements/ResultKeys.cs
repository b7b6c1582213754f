using Velvizo.Execution.Compiling.Deployment.Common;

namespace Velvizo.Execution.Compiling.Deployment.Statements
{
	/// <summary>
	/// The keys of the result arrays of insert (Foundation), delete (Fields) and update (Cells).
	/// </summary>
	internal static class Foundation
	{
		public const string MethodId = Constants.LabelId;
		public const string Error = Constants.LabelError;

		public static class Plural
		{
			public const string Messages = Constants.LabelErrorMessage;
		}
	}

	internal static class Fields
	{
		public const string DeleteSuccess = Constants.LabelError;
		public const string ErrorMessage = Constants.LabelErrorMessage;
	}

	internal static class Cells
	{
		public const string Failed = Constants.LabelError;
		public const string ErrorMessage = Constants.LabelErrorMessage;
	}
}
