/*
 * Holds one compiled function: its signature, constants, variables table and main block. Run
 * pushes a function frame sized to the variable count and copies parameter values in from the
 * exchange record. It then executes the main block, copies the parameters back to the record and
 * pops the frame.
 */
using System.Threading.Tasks;
using Velvizo.Execution.Compiling;
using Velvizo.Execution.Compiling.Compilers.Common;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Blocks {
	[System.Serializable]
	public sealed class CompiledFunction {
		private CompiledSignature signature;
		private IndexedList<Cell> constants;
		private VariablesTable variables;
		private CompiledBlock block;
		private bool isPublic;
		private string webServiceMethod;
		private string fullName;

		#region Properties

		public CompiledSignature Signature {
			get {
				return signature;
			}
			private set {
				signature = value;
			}
		}

		public IndexedList<Cell> Constants {
			get {
				return constants;
			}
			private set {
				constants = value;
			}
		}

		public VariablesTable Variables {
			get {
				return variables;
			}
			private set {
				variables = value;
			}
		}

		public CompiledBlock MainBlock {
			get {
				return block;
			}
			set {
				block = value;
			}
		}

		public bool Public {
			get {
				return isPublic;
			}
			set {
				isPublic = value;
			}
		}

		public string OptionalWebServiceMethod {
			get {
				return webServiceMethod;
			}
			set {
				webServiceMethod = value;
			}
		}

		public string FullName {
			get {
				return fullName;
			}
			set {
				fullName = value;
			}
		}
		#endregion

		#region Action
		/// <summary>
		/// Parameters are read after the frame is pushed and written back before it is popped, so
		/// both copies run while this call's frame is current.
		/// </summary>
		public async Task Run(IExecutionContext context, ExchangeRecord record) {
			context.PushFunctionFrame(this, Variables.Count);
			ReadExchangeRecord(context, record);
			await MainBlock.Execute(context);
			WriteExchangeRecord(context, record);
			context.PopFunctionFrame();
		}

		private void ReadExchangeRecord(IExecutionContext context, ExchangeRecord record) {
			int i = 0;
			// The index passed is the parameter's position in Signature.Parameters, so the third
			// parameter uses 2. WriteExchangeRecord counts the same way, so each value goes back
			// to the slot it came from.
			foreach (var p in Signature.Parameters) {
				p.ReadExchangeRecord(context, record, i);
				++i;
			}
		}

		private void WriteExchangeRecord(IExecutionContext context, ExchangeRecord record) {
			int i = 0;
			foreach (var p in Signature.Parameters) {
				p.WriteExchangeRecord(context, record, i);
				++i;
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Signature, constants and variables start empty, and MainBlock stays null until it is
		/// assigned, so it must be set before Run.
		/// </summary>
		public CompiledFunction() {
			signature = new CompiledSignature();
			constants = new IndexedList<Cell>();
			variables = new VariablesTable();
		}
		#endregion

	}
}
