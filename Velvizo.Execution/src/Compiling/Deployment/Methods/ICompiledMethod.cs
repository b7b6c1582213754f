using Velvizo.Execution.Compiling.Deployment.Statements;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
	/// <summary>A compiled method that has a position (element id)</summary>
	internal interface ICompiledMethod: ICompiledStatement
	{
		/// <summary>
		/// Id of the page element the method acts on.
		/// </summary>
		string ElementId { get; set; }

	}
}
