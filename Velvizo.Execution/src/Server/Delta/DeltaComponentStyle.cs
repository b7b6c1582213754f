/*
 * Records a component stylesheet in the server's virtual document, filing HRef under StyleId, and
 * sends itself to the client unchanged because it holds only plain values.
 */
using Velvizo.Execution.Server.VirtualDom;
using System;

namespace Velvizo.Execution.Server.Delta
{
    [Serializable]
    internal sealed class DeltaComponentStyle : IDelta
    {
        public IDeltaTarget Target { get; set; }
        public string HRef { get; set; }
        public long StyleId { get; set; }
        public DeltaType DeltaType
        {
            get { return Delta.DeltaType.ComponentStyle; }
        }
        public bool SendAfterLoad()
        {
            return false;
        }
        public IDelta GetClientVersion()
        {
            return this;
        }
        public void Apply(VirtualDocument document)
        {
            // Styles decides what happens when the same StyleId is added twice.
            document.Styles.Add(StyleId, HRef);
        }
    }
}
