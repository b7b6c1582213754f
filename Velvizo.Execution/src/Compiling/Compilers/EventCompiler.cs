/*
 * Compiles every event of a module and registers the results on the form. A handler identifier
 * without a dot is a form event and goes to FormEventCompiler; one with a dot is an element event
 * and goes to ElementEventCompiler. A duplicate is still compiled so its body gets checked, but it
 * is not added again. GetCompiledFunction, IsDuplicateEvent and AddEvent are static so that other
 * event compilers can share them.
 */
using Velvizo.Execution.Compiling.Compilers.Common;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Execution.SyntaxTree.Blocks;
using Velvizo.Extensibility.Operation;
using Velvizo.CommonUI.Reference;

namespace Velvizo.Execution.Compiling.Compilers
{
	internal sealed class EventCompiler
	{
		#region construction
		public EventCompiler(ModuleCompileContext context)
		{
			_context = context;
		}
		#endregion
		#region interface
		public void Compile()
		{
			foreach(Event ev in _context.Module.Events.Values)
				CompileEvent(ev);
		}
		#endregion
		#region implementation

		private void CompileEvent(Event ev)
		{
			string eventName         = ev.FunctionBody.Identifier;
			// The check runs before compiling, so the duplicate flag can also stop
			// ElementEventCompiler from changing the DOM template.
			bool   duplicate         = IsDuplicateEvent(_context, ev);
			CompiledEvent er;
			             if(eventName.IndexOf('.') == -1)
			     er  = CompileFormEvent(ev);
			else er  = CompileElementEvent(ev, duplicate);
			if(!duplicate)
				AddEvent(_context, eventName, er);
		}

		private CompiledEvent CompileFormEvent(Event ev)
		{
			FormEventCompiler compiler = new FormEventCompiler(_context, ev);
			return compiler.Compile();
		}

		private CompiledEvent CompileElementEvent(Event ev, bool duplicate)
		{
			ElementEventCompiler compiler = new ElementEventCompiler(_context, ev, duplicate);
			return compiler.Compile();
		}

		internal static CompiledFunction GetCompiledFunction(ModuleCompileContext module, Event ev)
		{
			var function = new CompiledFunction()
			{
				Public = false,
				FullName = FunctionCompiler.GetFunctionFullName(module, ev.FunctionBody),
			};
			// Parameter variables are added before the body is compiled, so the body compiles
			// against a variable list that already holds them.
			CompileEventParameters(module, ev, function);
			BlockCompiler compiler = new BlockCompiler(new FunctionCompileContext(function, module, ev.FunctionBody, ContextType.EventContext), ev.FunctionBody.Body);
			function.MainBlock = compiler.Compile(BlockTypes.MainBlock);
			return function;
		}

		private static void CompileEventParameters(ModuleCompileContext module, Event ev, CompiledFunction function)
		{
			foreach(EventParameter parameter in ev.Parameters)
				CompileParameter(module, function, parameter);
		}

		private static void CompileParameter(ModuleCompileContext module, CompiledFunction function, EventParameter parameter)
		{
			int index;
			string name = parameter.TokenName.Text;
			if(function.Variables.Contains(name))
			{
				string message = $"Duplicate variable '{name}'";
				module.Errors.Add(parameter.TokenName, message);
				// A repeated name is reported and given index 0, so the signature still gets one
				// entry per declared parameter.
				index = 0;
			}
			else index = function.Variables.Add(name);
			function.Signature.Parameters.Add(SyntaxTree.Blocks.Parameter.Compile(parameter.Sense, index, name));
		}


		internal static bool IsDuplicateEvent(ModuleCompileContext context, Event formEvent)
		{
			string name = formEvent.FunctionBody.Identifier;
			// The match is on the full identifier, e.g. "grid.OnClick".
			if(context.Compiling.Form.Events.ContainsName(name))
			{
				string message = $"WebApp already has a handler for the '{name}' event";
				context.Errors.Add(formEvent.FunctionBody.TokenName, message);
				return true;
			}
			return false;
		}
		
		internal static void AddEvent(ModuleCompileContext context, string eventName, CompiledEvent compiled)
		{
			IndexedList<CompiledEvent> events = context.Compiling.Form.Events;
			// Indexes are 1-based: the first event registered gets index 1.
			int index = events.Size + 1;
			events.Add(index, eventName, compiled);
		}
		#endregion
		#region private
		private readonly ModuleCompileContext _context;
		#endregion
	}
}
