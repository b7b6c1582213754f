/*
 * Holds one compiled module: its type, id, constants, functions and, for forms, a form section.
 * RunMainProcedure looks up the function named "main" and runs it with no exchange record. For
 * forms, Load, ExecuteLoad and Email run the after-load event if there is one. Load and Email then
 * render the document held by the context's document controller.
 */
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Compilers.Common;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Blocks {
	[System.Serializable]
	public sealed class CompiledModule : ICompiledObject {
		/// <summary>
		/// This is the name RunMainProcedure looks up in Functions.
		/// </summary>
		public const string MainProgramName = "main";
		private ModuleType type;
		private long id;
		private IndexedList<Cell> constants;
		private IndexedList<CompiledFunction> functions;
		private CompiledFormSection form;

		#region Properties

		public ModuleType Type {
			get {
				return type;
			}
			private set {
				type = value;
			}
		}
		public long Id {
			get {
				return id;
			}
			private set {
				id = value;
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
		public IndexedList<CompiledFunction> Functions {
			get {
				return functions;
			}
			private set {
				functions = value;
			}
		}

		public CompiledFormSection Form {
			get {
				return form;
			}
			set {
				form = value;
			}
		}
		#endregion

		#region Constructors

		public CompiledModule(ModuleType type, long objectId) {
			this.constants = new IndexedList<Cell>();
			this.functions = new IndexedList<CompiledFunction>();
			this.Type = type;
			this.Id = objectId;
		}
		#endregion

		public async Task RunMainProcedure(IExecutionContext context) {
			await Functions.GetFromName(MainProgramName).Run(context, null);
		}

		public bool IsMain() {
			// Form is read only when Type is Form, so a module of any other type returns false
			// without touching its form section.
			return Type == ModuleType.Form && Form.MainForm;
		}

		public bool HasAfterLoadEvent {
			get {
				return Form != null && Form.Events.ContainsName(CompiledFormSection.AfterLoadEvent);
			}
		}

		public async Task ExecuteLoad(IExecutionContext context) {
			// Because of the null check, a module with no form section does nothing here, unlike
			// Load and Email.
			if (Form != null && Form.Events.TryGetValue(CompiledFormSection.AfterLoadEvent, out var evt)) {
				await evt.Execute(context, null);
			}
		}

		/// <summary>
		/// Form is not null-checked here, so the module must have a form section. With an
		/// after-load event, the live document is printed after the event runs. Without one, the
		/// static HTML is returned as it stands.
		/// </summary>
		public async Task<string> Load(IExecutionContext context) {
			if (Form.Events.TryGetValue(CompiledFormSection.AfterLoadEvent, out var evt)) {
				await evt.Execute(context, null);
				var doc = new System.Text.StringBuilder();
				context.GetDocumentController().Document.Print(doc, 0);
				return doc.ToString();
			}
			return Form.StaticHtml;
		}

		public async Task<string> Email(IExecutionContext context) {
			// Unlike Load, this always renders the current document, whether or not an after-load
			// event ran.
			if (Form.Events.TryGetValue(CompiledFormSection.AfterLoadEvent, out var evt)) {
				await evt.Execute(context, null);
			}

			var doc = new System.Text.StringBuilder();
			context.GetDocumentController().Document.Email(doc, 0);
			return doc.ToString();
		}
	}
}
