/*
 * Compiled call argument carrying a direction, with asynchronous steps that populate one exchange
 * record slot at a given position and receive a value back from that slot.
 */
using Velvizo.Execution.Running;
using Velvizo.Execution.SyntaxTree.Interfaces;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
	public interface ICompiledParameter
	{
		ParameterSense Sense { get; }
		Task PopulateExchangeRecord(IExecutionContext context, ExchangeRecord record, int position);
		Task ReceiveBackExchangeRecord(IExecutionContext context, ExchangeRecord record, int position);
	}
}
