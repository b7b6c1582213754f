namespace Velvizo.Execution.Server.VirtualDom
{
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Text;

    /// <summary>
    /// Records one client-side event binding, written as script text into the page output.
    /// </summary>
    [System.Serializable]
    public sealed class VirtualEvent
    {
        public string ElementId { get; set; }
        public string EventAttribute { get; set; }
        public bool Printable { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PrintIfNeeded(StringBuilder builder, int prefix)
        {
            // Elements whose binding is already on the client leave Printable false, so nothing is
            // emitted for them here.
            if (Printable) Print(builder, prefix);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Print(StringBuilder builder, int prefix)
        {
            // A flag attribute in the start tag, data-gt-<event>, which main.js binds; the page
            // script finds the element's prefix from its component.
            builder.Append(" data-gt-");
            builder.Append(EventAttribute);
        }
    }
}
