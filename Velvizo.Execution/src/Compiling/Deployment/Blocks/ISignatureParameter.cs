/*
 * Describes a declared parameter by its direction, variable id and name, and copies its value
 * between an execution context and one slot of an exchange record, chosen by position.
 */
using Velvizo.Execution.Running;
using Velvizo.Execution.SyntaxTree.Interfaces;

namespace Velvizo.Execution.Compiling.Deployment.Blocks
{
	public interface ISignatureParameter
	{
		ParameterSense Sense { get; }
		int VariableId { get; }
		string Name { get; }
		void ReadExchangeRecord(IExecutionContext context, ExchangeRecord record, int position);
		void WriteExchangeRecord(IExecutionContext context, ExchangeRecord record, int position);
	}
}
