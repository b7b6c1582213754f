using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
	/// <summary>A compiled method that has cell indexing (row/col)</summary>
	internal interface ICompiledCellMethod: ICompiledMethod, ICompiledStatement
	{
		/// <summary>
		/// Row and column expressions select one cell of the target element.
		/// </summary>
		ICompiledExpression RowIndex { get; set; }
		ICompiledExpression ColIndex { get; set; }
	}
}
