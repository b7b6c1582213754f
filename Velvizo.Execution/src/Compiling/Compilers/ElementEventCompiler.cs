/*
 * Compiles an event handler whose identifier has the form "elementId.eventName" and attaches it to
 * the matching element in the form's virtual DOM template. The constructor splits the identifier
 * at its first dot. Compile first validates the element id, the event name, the parameter senses
 * and the element type, adding any problems to the module's error list and going on regardless. It
 * then builds the handler function through EventCompiler.GetCompiledFunction. Unless the event is
 * a duplicate, AddEventAttribute then reads the stored result to mark the element.
 */
using System;
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.SyntaxTree.Blocks;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Compiling.Compilers
{
	internal sealed class ElementEventCompiler : IEventCompiler
	{
		#region constructor

		public ElementEventCompiler(ModuleCompileContext context, Event formEvent, bool duplicate)
		{
			_context   = context;
			_event     = formEvent;
			string id  = formEvent.FunctionBody.Identifier;
			// Callers must pass an identifier that contains a dot; EventCompiler only routes such
			// identifiers here, e.g. "grid.OnCellClick" gives element "grid" and event
			// "OnCellClick".
			int    dot = id.IndexOf('.');
			_elementId = id.Substring(0, dot);
			_eventName = id.Substring(dot + 1);
			_duplicate = duplicate;
		}

		#endregion

		#region interface

		public const string OnCell    = "OnCell";
		public const string OnMessage = "OnMessage";

		public CompiledEvent Compile()
		{
			// Validation only records errors and never stops compilation, so a CompiledEvent is
			// returned even for an invalid handler.
			ValidateCompileElementEvent();
			_compiling = new CompiledEvent()
			{
				ElementId        = _elementId,
				ElementAttribute = _eventName, Function = EventCompiler.GetCompiledFunction(_context, _event)
			};
			// A duplicate has already been reported by EventCompiler, so it must leave the
			// template element untouched.
			if(!_duplicate)
				AddEventAttribute();
			return _compiling;
		}
		
		#endregion
		#region implementation

		/// <summary>
		/// Handlers whose names start with OnCell, and OnMessage, are marked not printable; e.g.
		/// "OnCellClick" gives false and "OnClick" gives true.
		/// </summary>
		private bool IsEventPrintable(string eventName) => !eventName.StartsWith(OnCell) && eventName != OnMessage;

		private void ValidateCompileElementEvent()
		{
			// The element type found here drives the per-event type checks below; an unknown id is
			// reported but the switch still runs.
			CheckValidElementId(out HtmlElementType type);
			switch(_eventName)
			{
				case "OnLoad":
				// These two events take no parameters and have no element type check, so they
				// return straight away.
				case "OnTextChanged": ValidateSignature(); return;
				case OnMessage: ValidateSignature(ParameterSense.ParameterIn, ParameterSense.ParameterRef);
					ValidateType(HtmlElementType.Component, type, "{0} may only be added to Component elements"); break;
				case ElementEventNames.EventCellMessage: ValidateSignature(ParameterSense.ParameterIn, ParameterSense.ParameterIn, ParameterSense.ParameterRef);
					ValidateType(HtmlElementType.Table, type, "{0} may only be added to Table elements"); break;
				case ElementEventNames.EventCellClick:
				case ElementEventNames.EventCellFocus:
				case ElementEventNames.EventCellBlur:
				case ElementEventNames.EventCellSearch: ValidateSignature(ParameterSense.ParameterIn, ParameterSense.ParameterIn);
					ValidateType(HtmlElementType.Table, type, "{0} may only be added to Table elements"); break;
				case "OnBlur":
				case "OnFocus": ValidateCompileFocusBlur(type); break;
				case "OnSearch": ValidateCompileSearch(type); break;
				case "OnClick":
				case "OnDoubleClick":
				case "OnContextMenu":
				case "OnMouseEnter": ValidateSignature(ParameterSense.ParameterIn, ParameterSense.ParameterIn);
					ValidateType(HtmlElementType.Element, type, "{0} may only be added to Element elements"); break;
				case "OnKeyEvent": ValidateSignature(ParameterSense.ParameterIn, 
						ParameterSense.ParameterIn, ParameterSense.ParameterRef); 
						ValidateType(HtmlElementType.Element, type, "{0} may only be added to Element elements"); break;
				default: 
					_context.Errors.Add(_event.FunctionBody.TokenName, "Not a valid HTML event");
					break;
			}
		}

		private void ValidateSignature(params ParameterSense[] senses)
		{
			if(_event.Parameters.Count != senses.Length)
				_context.Errors.AddParameterCountMismatch(_event.FunctionBody.TokenName, senses.Length, _event.Parameters.Count);
			// After a count mismatch, only the overlapping leading parameters are compared; e.g.
			// three expected senses against two declared parameters checks just the first two.
			int count = Math.Min(senses.Length, _event.Parameters.Count);
			for(int i = 0; i < count; i++)
			{
				EventParameter parameter = _event.Parameters[i];
				if(parameter.Sense != senses[i])
					_context.Errors.Add(parameter.TokenName, "Expected value to be marked 'ref'");
			}
		}

		private void ValidateType(HtmlElementType expected, HtmlElementType actual, string template)
		{
			// Element stands for any element.
			if(expected != actual && expected != HtmlElementType.Element)
			{
				// The template's {0} receives the event name, for example "OnMessage may only be
				// added to Component elements".
				string message = string.Format(template, _eventName);
				_context.Errors.Add(_event.FunctionBody.TokenName, message);
			}
		}

		private void CheckValidElementId(out HtmlElementType elementType)
		{
			if(!_context.Module.Form.ElementIds.TryGetValue(_elementId, out elementType))
			{
				string message = $"No element named '{_elementId}' - " +
					"'[elementId].[eventName]' identifier should be a valid html element id";
				_context.Errors.Add(_event.FunctionBody.TokenName, message);
			}
		}

		private void ValidateCompileSearch(HtmlElementType type)
		{
			// On a Table, OnSearch takes no parameters; a plain Element needs an extra parameter,
			// and other types are rejected.
			if(type == HtmlElementType.Table) ValidateSignature();
			else if(type == HtmlElementType.Element)
				_context.Errors.Add(_event.FunctionBody.TokenName, "Element requires an additional element event parameter");
			else _context.Errors.Add(_event.FunctionBody.TokenName, 
				"Only Tabular elements support the OnSearch event - " +
				"'[elementId].OnSearch' identifier should be a valid Tabular element id");
		}

		private void ValidateCompileFocusBlur(HtmlElementType type)
		{
			// Element types that allow focus take a parameterless handler; the same
			// element-parameter and unsupported-type errors follow as for OnSearch.
			if(ElementEventNames.ElementAllowsFocus(type)) ValidateSignature();
			else if(type == HtmlElementType.Element)
				_context.Errors.Add(_event.FunctionBody.TokenName, "Element requires an additional element event parameter");
			else _context.Errors.Add(_event.FunctionBody.TokenName, 
				"Only Tabular, Text, Int, Real, Percent, Select, Date, Time, DateTime, Password and HtmlEditor elements "+
				"support the Focus or Blur events - '[elementId].Blur' identifier should be a valid widget element id");
		}

		private void AddEventAttribute()
		{
			// If the template has no element with this id, nothing is added.
			if(_context.Compiling.Form.DocumentTemplate.TryGetElementById(_compiling.ElementId, out VirtualElement element))
				AddEventToElement(_compiling, element);
		}

		private void AddEventToElement(CompiledEvent handler, VirtualElement element)
		{
			switch(handler.ElementAttribute)
			{
				case "OnSearch":
					// OnSearch is signalled by a data-e attribute instead of a registered event.
					element.AddAttribute("data-e", "true");
					break;
				case "OnDoubleClick":
				case "OnContextMenu":
				case "OnMouseEnter":
					// These three events add nothing to the element.
					break;
				default: element.AddEvent(handler.ElementAttribute, new VirtualEvent()
				{
					ElementId = handler.ElementId, 
					EventAttribute = handler.ElementAttribute, 
					Printable = IsEventPrintable(handler.ElementAttribute)
					}); break;
			}
		}
		#endregion
		#region private
		private readonly ModuleCompileContext _context;
		private readonly Event _event;
		private readonly string _elementId;
		private readonly string _eventName;
		private readonly bool _duplicate;
		/// <summary>
		/// Set by Compile before AddEventAttribute reads it.
		/// </summary>
		private CompiledEvent _compiling;
		#endregion
	}
}
