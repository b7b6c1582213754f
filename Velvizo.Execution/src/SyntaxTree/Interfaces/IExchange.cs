/*
 * Parameter exchange buffer: values by position, sized by Size, plus a single return value.
 */
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.SyntaxTree.Interfaces
{
	public interface IExchange
	{
		int Size { get; }
		void SetParameterValue(int position, Cell value);
		Cell GetParameterValue(int position);
		void SetReturnValue(Cell value);
		Cell GetReturnValue();
	}
}
