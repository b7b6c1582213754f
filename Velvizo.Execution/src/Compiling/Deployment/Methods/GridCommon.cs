/*
 * Helpers that return the element id of a located element, first giving it a newly generated id
 * when it has none by applying a DeltaSetElementId through the document controller.
 */
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
    internal static class GridCommon
    {
        public static string EnsureElementId(IExecutionContext context, IDeltaTarget target)
        {
            DocumentController controller = context.GetDocumentController();
            VirtualElement elem = target.Locate(controller.Document);
            // Null, empty and whitespace-only ids all count as missing.
            if (string.IsNullOrWhiteSpace(elem.ElementId))
            {
                return GenerateId(target, controller);
            }
            return elem.ElementId;
        }

        private static string GenerateId(IDeltaTarget target, DocumentController controller)
        {
            string id = controller.Document.GenerateId();
            // The id is generated before the delta is built because the delta carries it, and the
            // same value is returned to the caller.
            DeltaSetElementId aff = new DeltaSetElementId { Target = target, LocalId = id };
            controller.Apply(aff);
            return id;
        }

        /// <summary>
        /// Convenience overload that addresses the contents of one cell of the grid.
        /// </summary>
        public static string EnsureElementId(IExecutionContext context, string GridId, int row, int col) =>
            EnsureElementId(context, new TableCellContentsTarget { ElementId = GridId, Row = row, Col = col });
    }
}
