/*
 * Deletes one table row from an element that is found by its id in the virtual document. If the
 * deletion reports failure, it throws ElementNotFoundException with a message that describes the
 * row.
 */
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Server.VirtualDom;
using System;

namespace Velvizo.Execution.Server.Delta
{
    [Serializable]
    internal sealed class DeltaDeleteRow : IDelta
    {
        public IDeltaTarget Target { get; private set; }
        public int Row { get; set; }
        public IDelta GetClientVersion()
        {
            return this;
        }
        /// <summary>
        /// The constructor is the only place Target is set, since the setter is private, so the
        /// target is always an ElementTarget for this id.
        /// </summary>
        public DeltaDeleteRow(string elementId)
        {
            Target = new ElementTarget(elementId);
        }
        public bool SendAfterLoad()
        {
            return false;
        }
        public DeltaType DeltaType
        {
            get { return Delta.DeltaType.DeleteTableRow; }
        }
        public void Apply(VirtualDocument document)
        {
            bool success = Target.Locate(document).DeleteTableRow(Row);
            if (!success)
            {
                throw new ElementNotFoundException(GetExceptionMessage());
            }
        }
        private string GetExceptionMessage()
        {
            // This row target is built only to describe the row that could not be deleted.
            TableRowTarget rowTarget = new TableRowTarget() { ElementId = Target.ElementId, Row = Row };
            return rowTarget.GetDescription();
        }
    }
}
