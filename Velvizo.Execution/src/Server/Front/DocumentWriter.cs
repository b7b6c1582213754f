/*
 * Builds a complete HTML page as text around an already rendered body, in one of two shapes. For
 * the browser, the head gets the title, the jQuery and main.js references, the document's external
 * and inline scripts, and its styles. It also gets a script that constructs the client-side
 * GT.Document with the virtual document id, an optional favicon and any load deltas. For email,
 * the head holds only the title, a base element for the given server address, and the styles from
 * the awaited StylesPrinter.PrintForEmail. The body text is inserted verbatim between the head and
 * the closing html tag.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Web;

using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Execution.Compiling.Deployment.Common;

namespace Velvizo.Execution.Server.Front
{
    internal sealed class DocumentWriter
    {
        private readonly CompiledModule _form;
        private readonly VirtualDocument _root;
        private readonly string _virtualId;
        private readonly bool _afterLoadEvent;
        private readonly string _deltas;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DocumentWriter(CompiledModule form, VirtualDocument root, bool afterLoad, string deltas)
        {
            CommonUI.AdmissionTicket.Validate();
            _form = form;
            _root = root;
            _virtualId = root.Id;
            _afterLoadEvent = afterLoad;
            _deltas = deltas;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WriteForWeb(string bodyOuterHtml)
        {
            var builder = new StringBuilder();
            // The value 60000 is rendered with the invariant culture and passed as the second
            // argument of the GT.Document constructor.
            var interval = 60000.ToString(CultureInfo.InvariantCulture);

            builder.AppendLine("<!DOCTYPE html>");
            builder.AppendLine("<html>");

            WriteHeadForWeb(builder, interval);

            // The body is appended exactly as given, with no encoding, so it must already be
            // finished markup.
            builder.AppendLine(bodyOuterHtml);

            builder.AppendLine("</html>");

            return builder.ToString();
        }


        /// <summary>
        /// Writes the document to send by email.
        /// </summary>
        /// <param name="baseUrl">i.e. the address of the server whose content is. The context.Base.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<string> WriteForEmail(string bodyOuterHtml, string baseUrl)
        {
            var builder = new StringBuilder();

            builder.AppendLine("<!DOCTYPE html>");
            builder.AppendLine("<html>");

            await WriteHeadForEmail(builder, baseUrl).ConfigureAwait(false);

            builder.AppendLine(bodyOuterHtml);

            builder.AppendLine("</html>");

            return builder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteHeadForWeb(StringBuilder builder, string interval)
        {
            builder.Append("<head>");

            WriteTitle(builder);
            WriteStaticReferences(builder);
            WriteIncludedJS(builder);
            WriteScriptCode(builder);

            var stylesPrinter = new StylesPrinter(builder, _root);

            stylesPrinter.PrintForWeb();

            // The initialization script follows the static and included script tags, so in
            // document order the main.js reference comes before the new GT.Document call.
            WriteInitializationScript(builder, interval);
            IncludeFaviconIfAvailable(builder);
            IncludeDelta(builder);

            builder.AppendLine("</head>");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task WriteHeadForEmail(StringBuilder builder, string baseUrl)
        {
            builder.Append("<head>");

            WriteTitle(builder);

            WriteBaseUrl(builder, baseUrl);

            var stylesPrinter = new StylesPrinter(builder, _root);

            await stylesPrinter.PrintForEmail(baseUrl).ConfigureAwait(false);

            builder.AppendLine("</head>");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteBaseUrl(StringBuilder builder, string baseUrl)
        {
            builder.Append("<base href=\"");
            builder.Append(baseUrl);
            // A slash is appended after the address, so a base given without a trailing slash
            // resolves relative paths beneath it.
            builder.Append("/\">");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void IncludeDelta(StringBuilder builder)
        {
            if (string.IsNullOrWhiteSpace(_deltas) is false)
            {
                builder.Append("<script>");
                builder.AppendLine();
                builder.Append("var loadDeltas=");
                // The deltas are inserted verbatim as the right-hand side of loadDeltas, so they
                // must already be a valid script expression. Blank deltas produce no script
                // element.
                builder.Append(_deltas);
                builder.AppendLine("</script>");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteInitializationScript(StringBuilder builder, string interval)
        {
            // With form id 7, virtual id "v1" and afterLoad true, this writes var <prefix>7=new
            // GT.Document('v1',60000,1); inside a script element, where <prefix> is
            // Constants.GtInstancePrefix.
            builder.Append("<script>var ");
            builder.Append(GetFormName());
            builder.Append("=new GT.Document(");
            builder.Append("'");
            builder.Append(_virtualId);
            builder.Append("',");
            builder.Append(interval);
            builder.Append(",");
            builder.Append(BooleanToInt(_afterLoadEvent));
            builder.AppendLine(");</script>");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetFormName()
        {
            // Using the invariant culture keeps the id text independent of the server's culture.
            return Constants.GtInstancePrefix + _form.Id.ToString(CultureInfo.InvariantCulture);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteStaticReferences(StringBuilder builder)
        {
            builder.AppendLine(" <script src=\"/gtFiles/jquery/js/jquery-3.2.1.min.js\"></script>");
            builder.AppendLine(" <script src=\"/gtFiles/jquery/js/jquery-ui.js\"></script>");
            builder.AppendLine(" <link rel=\"stylesheet\" href=\"/gtFiles/jquery/css/jquery-ui.css\">");

            builder.Append(" <script src=\"/gtscripts/gt/main.js?v=");
            // The executing assembly's version is added as a query value, so each new version
            // gives main.js a new address and browsers do not reuse an older cached copy.
            builder.Append(Assembly.GetExecutingAssembly().GetName().Version.ToString());
            builder.AppendLine("\"></script>");
        }

        /// <summary>
        /// Imports also the scripts resources.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteIncludedJS(StringBuilder builder)
        {
            // Each external script entry of the virtual document becomes its own script tag, in
            // iteration order.
            foreach (var entry in _root.IterateExternalScripts())
            {
                WriteIncludedJS(builder, entry);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteIncludedJS(StringBuilder builder, DocumentScripts.Entry entry)
        {
            builder.Append(" <script src=\"");
            builder.Append(entry.Address);
            builder.Append("\"");

            // The option is written raw inside the tag, and the address is not encoded either.
            if (string.IsNullOrWhiteSpace(entry.Option) is false)
            {
                builder.Append(" ");
                builder.Append(entry.Option);
            }

            builder.AppendLine("></script>");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteScriptCode(StringBuilder builder)
        {
            // Each inline script is wrapped in its own script element without escaping.
            foreach (var scriptCode in _root.Scripts)
            {
                builder.AppendLine(" <script>");
                builder.AppendLine(scriptCode);
                builder.AppendLine("</script>");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteTitle(StringBuilder builder)
        {
            builder.Append("<title>");
            // The title is HTML-encoded, as is the favicon below, unlike the script addresses and
            // the body.
            builder.Append(HttpUtility.HtmlEncode(_form.Form.Title));
            builder.AppendLine("</title>");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string BooleanToInt(bool value)
        {
            return value ? "1" : "0";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void IncludeFaviconIfAvailable(StringBuilder builder)
        {
            if (string.IsNullOrWhiteSpace(_form.Form.Favicon) is false)
            {
                builder.Append("<link rel=\"shortcut icon\" href=\"");
                builder.Append(HttpUtility.HtmlEncode(_form.Form.Favicon));
                builder.AppendLine("\"/>");
            }
        }
    }
}
