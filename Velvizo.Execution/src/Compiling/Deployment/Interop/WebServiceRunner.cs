/*
 * Serves a compiled function as a web service. It parses the request's posted JSON into a tree and
 * copies its named members into an exchange record, by parameter position. It then runs the
 * function in a fresh execution context. Finally, it writes the out and ref parameters, plus any
 * return value, back as a JSON reply. Run's steps must stay in that order: the context must exist
 * before the function runs, and the record must be filled before the call and read only after it.
 */
namespace Velvizo.Execution.Compiling.Deployment.Interop
{
	using System;
	using System.Text;
	using System.Threading.Tasks;
	using global::Velvizo.Extensibility;
	using global::Velvizo.Extensibility.Interfaces;
	using global::Velvizo.Extensibility.Operation;
	using global::Velvizo.Execution.Running;
	using global::Velvizo.Execution.Server.Front;
	using global::Velvizo.Execution.Compiling.Deployment.Library;
	using global::Velvizo.Execution.Compiling.Deployment.Blocks;
	using global::Velvizo.Execution.SyntaxTree.Interfaces;

	internal sealed class WebServiceRunner
	{
		#region Fields
		private readonly RequestContext _context;
		private readonly CompiledFunction _function;
		private readonly ExchangeRecord _record;
		#endregion
		#region Constructors
		public WebServiceRunner(RequestContext context, CompiledFunction function)
		{
			_context = context;
			_function = function;
			// The record has one slot per signature parameter. Slot index equals the parameter's
			// position in Signature.Parameters.
			_record = new ExchangeRecord(function.Signature.Parameters.Count);
			return;
		}
		#endregion
		#region Methods
		public async Task Run()
		{
			// -- Create a new execution context
			_context.RequestHandler.CreateExecutionContext();
			// Read only after CreateExecutionContext, so the function runs in the new context
			// rather than a previous one.
			ExecutionContext execution = _context.RequestHandler.Execution;
			// -- Pass inputs as the exchange record
			PopulateExchangeRecord();
			// -- Call the function.
			await _function.Run(execution, _record);
			// -- Return outputs as specified by exchange record
			ReceiveBackExchangeRecord(execution);
		}
		#endregion
		#region Implementation
		private void PopulateExchangeRecord()
		{
			string data = GTArrow.GetRequestPostData(_context.Listener.Request);
			TreeArray tree = new TreeArray();
			var reader = new JsonToTreeReader(data, tree);
			reader.Read();
			// ix follows enumeration order. This keeps each slot aligned with Parameters[index],
			// which ReceiveBackParameter uses. For example, the third parameter always uses slot
			// 2.
			int ix = 0;
			foreach(ISignatureParameter parameter in _function.Signature.Parameters)
			{
				PopulateInboundParameter(tree, ix, parameter);
				ix++;
			}
			return;
		}
		private void PopulateInboundParameter(TreeArray tree, int index, ISignatureParameter parameter)
		{
			// Out parameters take nothing from the request. A missing JSON member leaves its slot
			// untouched rather than failing.
			if(parameter.Sense == ParameterSense.ParameterIn)
			{
				// -- Retrieve a value.
				if(tree.TryGetChild(parameter.Name, out ITreeArray child))
				{
					_record.SetParameterValue(index, child.RootValue);
				}
			}
			else if(parameter.Sense == ParameterSense.ParameterRef)
			{
				// -- Retrieve an id
				if(tree.TryGetChild(parameter.Name, out ITreeArray child))
				{
					// -- Set all fields
					_record.SetParameterValue(index, child.RootValue);
					// A ref parameter gets both its root value and the whole subtree, so the
					// function can read the nested fields as well as the scalar.
					_record.SetArray(index, child);
				}
			}
			return;
		}
		private void ReceiveBackExchangeRecord(ExecutionContext execution)
		{
			TreeArray tree = new TreeArray();
			for(int ix = 0; ix < _record.Size; ix++)
			{
				ReceiveBackParameter(ix, tree);
			}
			// The return value is added under the member name "result", after all outbound
			// parameters.
			if(_function.Signature.ReturnsValue)
			{
				// -- Create a variable named result with the return value
				tree.AddChildWithValue("result", execution.GetReturnValue());
			}
			// -- Send the result as a JSON string.
			var sb = new StringBuilder();
			var printer = new TreeToJsonPrinter(tree, sb, 0);
			printer.Print();
			// Sent as a single UTF-8 JSON string.
			_context.RequestHandler.SendReply(sb.ToString(), "application/json; charset=utf-8");
		}
		private void ReceiveBackParameter(int index, TreeArray tree)
		{
			ISignatureParameter parameter = _function.Signature.Parameters[index];
			// In parameters are not echoed back, so the reply holds only out and ref members.
			if(ParameterIsOutbound(parameter))
			{
				Cell cell = _record.GetParameterValue(index);
				ITreeArray child = _record.GetArray(index);
				// The slot's current value overwrites the array's root, so the scalar and its
				// nested fields go out together under the parameter name.
				child.RootValue = cell;
				// -- Add the parameter's array.
				tree.InsertBranch(parameter.Name, child);
			}
			return;
		}
		private static bool ParameterIsOutbound(ISignatureParameter parameter)
		{
			return
				parameter.Sense == ParameterSense.ParameterOut ||
				parameter.Sense == ParameterSense.ParameterRef;
		}
		#endregion
	}
}
