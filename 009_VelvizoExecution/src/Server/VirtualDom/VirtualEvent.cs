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
            builder.Append("bindEvent(");
            builder.Append(EventAttribute);
            builder.Append(",");
            builder.Append("function(event)");
            // A prefix of 0 adds nothing, so the element id is written bare. Any other value is
            // written in quotes just before the id; a prefix of 3 adds "3".
            if(prefix != 0)
            {
                builder.Append(@"""");
                builder.Append(prefix.ToString(CultureInfo.InvariantCulture));
                builder.Append(@"""");
            }
            builder.Append(ElementId);
            builder.Append(@",""");
            builder.Append(EventAttribute);
            builder.Append(@""",event");
            builder.Append("});");
        }
    }
}
