/*
 * Replaces the text of the located element in the virtual document. The delta holds only a target
 * and a string, so GetClientVersion returns the same object.
 */
using Velvizo.Execution.Server.VirtualDom;
using System;

namespace Velvizo.Execution.Server.Delta
{
    [Serializable]
    internal sealed class DeltaEditText : IDelta
    {
        public IDeltaTarget Target { get; set; }
        public string Text { get; set; }
        public DeltaType DeltaType
        {
            get { return Delta.DeltaType.EditText; }
        }
        public bool SendAfterLoad()
        {
            return false;
        }
        public void Apply(VirtualDocument document)
        {

            Target.Locate(document).SetText(Text);
        }
        public IDelta GetClientVersion()
        {
            return this;
        }
    }
}
