/*
 * Applies posted form values to a virtual document. ReadPostedValues walks the posted rows from
 * the arrow in order. The virtual-id row is skipped, and a timezone row with an integer value sets
 * the execution context's timezone offset. Any other row is matched to an element by id, possibly
 * inside a prefixed child document, and that element's value, value key and optional checked flag
 * are overwritten.
 */
using ExecutionCode = Velvizo.Execution.Running;
using VirtualDOM = Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Server.Front
{
    /// <summary>
    /// This class provides the posted values in the current context.
    /// </summary>
    internal sealed class PostedValuesReader
    {
        public const string TimezoneId = "_gt_timezone";
        public const string VirtualId = "_virtualId";
        private readonly GTArrow _arrow;
        private readonly ExecutionCode.IExecutionContext _execution;

        /// <summary>
        /// Creates a new set of posted values.
        /// </summary>
        public PostedValuesReader(GTArrow arrow, ExecutionCode.IExecutionContext execution)
        {
            _arrow = arrow;
            _execution = execution;
        }

        /// <summary>
        /// Extracts new display values from the posting.
        /// </summary>
        public void ReadPostedValues(VirtualDOM.VirtualDocument document)
        {
            foreach (FormElementData row in _arrow.Elements)
            {
                this.ProcessRow(document, row);
            }
        }

        private void ProcessRow(VirtualDOM.VirtualDocument document, FormElementData row)
        {
            // Rows with the virtual id are skipped entirely and never reach element lookup.
            if (row.ElementId == PostedValuesReader.VirtualId)
            {
                return;
            }

            int offset;
            // A timezone row whose value is not an integer is not consumed here; it falls through
            // to element lookup under its own id.
            if (row.ElementId == PostedValuesReader.TimezoneId && int.TryParse(row.Value, out offset))
            {
                _execution.TimezoneOffset = offset;
                return;
            }

            VirtualDOM.VirtualElement input;
            if (PostedValuesReader.TryGetInputElement(document, row, out input))
            {
                PostedValuesReader.ProcessRegularElement(row, input);
            }
        }

        private static void ProcessRegularElement(FormElementData row, VirtualDOM.VirtualElement input)
        {
            input.EditAttribute("value", row.Value);
            input.ValueKey = row.ValueKey;

            // The checked flag is only changed when the row supplies one; a null leaves the
            // element's current state.
            if (row.Checked.HasValue)
            {
                input.SetFlagAttribute("checked", row.Checked.Value);
            }
        }

        private static bool TryGetInputElement(VirtualDOM.VirtualDocument root, FormElementData row, out VirtualDOM.VirtualElement element)
        {
            // The parsed prefix selects the child document. Ids without a parsable prefix get
            // prefix 0.
            var descriptor = PostedValueDescriptor.Parse(row.ElementId);
            return root.GetChildDocument(descriptor.Prefix).TryGetElementById(descriptor.ElementId, out element);
        }
    }
}
