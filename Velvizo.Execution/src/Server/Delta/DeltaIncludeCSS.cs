/*
 * Adds a stylesheet reference, given by Address and an Option string, to the virtual document
 * through IncludeCSS. The same object is sent to the client, and it is not held back until after
 * load.
 */
using Velvizo.Execution.Server.VirtualDom;
using System;

namespace Velvizo.Execution.Server.Delta
{
    [Serializable]
    internal sealed class DeltaIncludeCSS : IDelta
    {
        public IDeltaTarget Target { get; set; }
        public DeltaType DeltaType
        {
            get { return Delta.DeltaType.IncludeCSS; }
        }
        public string Address { get; set; }
        public string Option { get; set; }
        public void Apply(VirtualDocument document)
        {
            document.IncludeCSS(this.Address, this.Option);
        }
        public IDelta GetClientVersion()
        {
            return this;
        }
        public bool SendAfterLoad()
        {
            return false;
        }
    }
}
