/*
 * Requests focus on an element. Apply only locates the target and changes nothing in the virtual
 * document. Unlike the other deltas here, its SendAfterLoad returns true.
 */
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Server.VirtualDom;
using System;

namespace Velvizo.Execution.Server.Delta
{
    [Serializable]
    internal sealed class DeltaFocus : IDelta
    {
        public IDeltaTarget Target { get; set; }
        public DeltaType DeltaType
        {
            get { return Delta.DeltaType.ElementFocus; }
        }
        public void Apply(VirtualDocument document)
        {
            Target.Locate(document);
        }
        public IDelta GetClientVersion()
        {
            return this;
        }
        public bool SendAfterLoad()
        {
            return true;
        }
    }
}
