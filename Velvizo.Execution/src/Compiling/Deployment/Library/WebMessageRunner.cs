/*
 * Forwards a value from a child document to the message event handler on the parent-document
 * element that hosts it. Run first resolves the parent document, its compiled module, the hosting
 * element and the handler, and keeps them in fields. Only if every lookup succeeds does it build
 * an ExchangeRecord and execute the handler. Tables receive row, column and value; other elements
 * receive instance index and value. The handler runs with the controller's current child switched
 * to the parent document, and the previous one is set back afterwards.
 */
using System;
using System.Threading.Tasks;

using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	internal sealed class WebMessageRunner
	{
		private readonly int _variableId;
		private readonly bool _local;

		private readonly IExecutionContext
			_context;

		/// <summary>
		/// Set by TryGetParentEvent and read by RunEvent and the record builders, so these fields
		/// are valid only after a successful lookup.
		/// </summary>
		private CompiledEvent _handler;
		private VirtualDocument _document;
		private VirtualDocument _parentDocument;
		private VirtualElement _parentElement;

		public WebMessageRunner
			(IExecutionContext context,
				int variableId,
				bool local)
		{
			_context = context;
			_variableId = variableId;
			_local = local;
		}

		public async Task Run()
		{
			if (TryGetParentEvent())
				await RunEvent();
		}

		private bool TryGetParentEvent()
		{
			var controller = _context.GetDocumentController();
			_document = controller.Document;
			// The conditions short-circuit, so each lookup runs only if the previous one
			// succeeded. A document with no parent element id, or an unknown parent document,
			// module, element or event, makes Run do nothing.
			return
				!string.IsNullOrEmpty(_document.ParentElementId) &&
					controller.TryGetChildDocument(_document.ParentDocumentId, out _parentDocument) &&
					_context
						.TryGetModule(_parentDocument.PackageId, _parentDocument.FormId, out CompiledModule module) &&
					_parentDocument.TryGetElementById(_document.ParentElementId, out _parentElement) &&
					module.Form.Events.TryGetValue(GetEventName(_parentElement), out _handler);
		}

		/// <summary>
		/// The handler's name as ElementEventCompiler stores it: "id.OnCellMessage" for tables,
		/// "id.OnMessage" for other elements.
		/// </summary>
		internal static string GetEventName(VirtualElement element)
		{
			return
				element.IsTable
					? element.ElementId + "." + Compilers.ElementEventNames.EventCellMessage
					: element.ElementId + "." + Compilers.ElementEventNames.EventMessage;
		}

		private async Task RunEvent()
		{
			// The record is built before the current child is switched, so GetInstanceIndex still
			// sees the child document's prefix.
			var record = BuildExchangeRecord();
			var controller = _context.GetDocumentController();
			var prefix = controller.CurrentChild;
			controller.SetCurrentChild(_document.ParentDocumentId);
			await _handler.Execute(_context, record);
			controller.SetCurrentChild(prefix);
		}

		private ExchangeRecord BuildExchangeRecord()
		{
			return
				_parentElement.IsTable
					? BuildTableExchangeRecord()
					: BuildComponentExchangeRecord();
		}

		private ExchangeRecord BuildTableExchangeRecord()
		{
			// Slot 0 holds the row, slot 1 the column and slot 2 the value with its array.
			var record = new ExchangeRecord(3);
			LoadRowCol(record);
			SetValuesArray(record, 2);
			return record;
		}

		private void LoadRowCol(ExchangeRecord record)
		{
			int row = 0;
			foreach (var tr in _parentElement.GetRows())
			{
				int col = 0;
				foreach (var td in tr.GetCells())
				{
					// Row and column are zero-based positions in GetRows/GetCells order. For
					// example, a target in the second cell of the third row gives row 2, col 1. If
					// no cell matches ParentTargetId, slots 0 and 1 are left unset.
					if (td.ElementId == _document.ParentTargetId)
					{
						record.SetParameterValue(0, (Cell)(int?)row);
						record.SetParameterValue(1, (Cell)(int?)col);
						return;
					}
					col++;
				}
				row++;
			}
		}

		private void SetValuesArray(ExchangeRecord record, int position)
		{
			// Both the scalar value and the array of the variable go into the same parameter slot.
			record
				.SetParameterValue(position, _context.GetVariableValue(_variableId, _local));
			record.SetArray(position, _context.GetArray(_variableId, _local));
		}

		private ExchangeRecord BuildComponentExchangeRecord()
		{
			// Slot 0 holds the instance index and slot 1 the value.
			var record = new ExchangeRecord(2);
			LoadIndex(record);
			SetValuesArray(record, 1);
			return record;
		}

		private void LoadIndex(ExchangeRecord record)
		{
			int index = GetInstanceIndex();
			record.SetParameterValue(0, (Cell)(int?)index);
		}

		private int GetInstanceIndex()
		{
			// The index counts every child node, not only components, up to the first
			// VirtualComponent whose Prefix equals the current child. A matching component that is
			// the third child gives 2, and no match returns 0.
			int index = 0;
			var prefix = _context.GetDocumentController().CurrentChild;
			foreach (var node in _parentElement.ChildNodes)
			{
				if (IsNodeComponentBody(node, prefix))
					return index;
				index++;
			}
			return 0;
		}

		private bool IsNodeComponentBody(IVirtualNode node, int prefix)
		{
			// Nodes that are not components give null, which never equals prefix.
			return
				(node as VirtualComponent)?.Prefix == prefix;
		}
	}
}
