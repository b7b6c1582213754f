/*
 * Runs the "onParentNext" event of a child form embedded at a located element, passing it one
 * variable. Run looks up the element, reads its "response" attribute as the child's prefix, then
 * finds the child document and its compiled module. If any lookup fails, Run does nothing. The
 * lookup stores the prefix and child document in fields, and RunEvent relies on them, so the
 * lookup must come first.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
    internal sealed class ComponentMessageRunner
    {
        private readonly IExecutionContext _context;
        private readonly IDeltaTarget _target;
        private readonly int _variableId;
        private readonly bool _local;

        /// <summary>
        /// Set by TryGetChildEvent; its package and form ids select the compiled module whose
        /// events are searched.
        /// </summary>
        private VirtualDocument _childDocument;
        /// <summary>
        /// Parsed by TryGetPrefix during the lookup; RunEvent then makes it the controller's
        /// current child.
        /// </summary>
        private int _prefix;

        public ComponentMessageRunner(IExecutionContext context, IDeltaTarget target, int variableId, bool local)
        {
            _context = context;
            _target = target;
            _variableId = variableId;
            _local = local;
        }

        public async Task Run()
        {
            CompiledEvent handler;
            if (!TryGetChildEvent(out handler))
                return;
            await RunEvent(handler);
        }

        private bool TryGetChildEvent(out CompiledEvent handler)
        {
            var controller = _context.GetDocumentController();
            var document = controller.Document;
            handler = null;
            VirtualElement element;
            // Short-circuit order means the prefix is parsed only once the element has been found.
            if (!_target.TryLocate(document, out element) || !TryGetPrefix(element, out _prefix))
                return false;
            if (!controller.TryGetChildDocument(_prefix, out _childDocument))
                return false;
            CompiledModule module;
            return _context.TryGetModule(_childDocument.PackageId, _childDocument.FormId, out module) &&
                   module.Form.Events.TryGetValue("onParentNext", out handler);
        }

        private static bool TryGetPrefix(VirtualElement element, out int prefix)
        {
            // NumberStyles.Any with the invariant culture also accepts forms like " +12 "; a value
            // that is not an integer fails the parse, so Run does nothing.
            return int.TryParse(element.GetAttributeValue("response"), NumberStyles.Any,
                CultureInfo.InvariantCulture, out prefix);
        }

        private async Task RunEvent(CompiledEvent handler)
        {
            var controller = _context.GetDocumentController();
            var record = BuildExchangeRecord();
            var previous = controller.CurrentChild;
            // The handler runs with the child selected as current; the earlier child is put back
            // once the handler completes.
            controller.SetCurrentChild(_prefix);
            await handler.Execute(_context, record);
            controller.SetCurrentChild(previous);
        }

        private ExchangeRecord BuildExchangeRecord()
        {
            var array = _context.GetPrepareArray(_variableId, _local);
            var value = _context.GetVariableValue(_variableId, _local);
            // One-slot record: slot 0 carries both the variable's prepare array and its value,
            // both read using the _local flag given at construction.
            var record = new ExchangeRecord(1);
            record.SetArray(0, array);
            record.SetParameterValue(0, value);
            return record;
        }
    }
}
