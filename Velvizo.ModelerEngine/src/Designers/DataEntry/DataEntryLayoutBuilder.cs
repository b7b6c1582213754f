/*
 * Writes the HTML form for a DataEntry endpoint into the context's shared FormBuilder and returns
 * it as a string. Build runs in a fixed order: it clears the builder and opens the form, lets each
 * step of Parameters.Sequence draw through its controller, adds the Save button and the message
 * span, then closes the form. The public title, textbox and CutName helpers append fragments to
 * the same builder. The ids of the button and span come from the context's IdentifierNamer, using
 * the two constant base names.
 */
using System.Text;
using Velvizo.ModelerEngine.Tables;

namespace Velvizo.ModelerEngine.Designers.DataEntry
{
    public sealed class DataEntryLayoutBuilder
    {
		/// <summary>
		/// Base names handed to the namer; the namer turns them into the actual ids of the Save
		/// button and the message span.
		/// </summary>
		public const string BtConfirm = "BtConfirm";
		public const string SpanMessage = "SpanMessage";

		
		private readonly DataEntryContext _context;
        private readonly StringBuilder _builder;
        private readonly IdentifierNamer _namer;


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DataEntryLayoutBuilder(DataEntryContext context)
        {
            _context = context;
            _builder = context.FormBuilder;
            _namer   = context.Namer;
        }// end constructor


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string Build()
        {
            BeginBody();
            InputSequence();
            ConfirmButton();
            ErrorSection();

            EndBody();

            return _builder.ToString();
        }// end method
        

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void BeginBody()
        {
            // Clearing makes Build repeatable: a second call starts a fresh form instead of
            // appending to the previous output.
            _builder.Clear();
            _builder.AppendLine(@"<form id=""MainForm"" name=""MainForm"" method=""post"" action=""/"" class=""needs-validation"" novalidate=""novalidate"">");
        }// end method


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void EndBody()
        {
            _builder.Append("</form>");
        }// end method


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InputSequence()
        {
            // Steps draw in list order, so Sequence order is the order of the inputs on the form;
            // an empty sequence yields a form holding only the button and the message span.
            foreach( var step in _context.Parameters.Sequence ) {
				step.GetController(_context).Draw();
			}
		}// end method


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void PrintRegularEntry(string fieldname, string id, string type)
        {
            _builder.Append("<div class=\"form-group row resultfield\">");
            this.UpperLeftTitle(fieldname, id);

            this.PrintTextbox(id, type);

            _builder.Append("</div>");
        }// end method


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UpperLeftTitle(string fieldName, string id)
        {
            _builder.Append("<table class=\"resultfield\">");
            _builder.Append("<tr class=\"resultfield\">");

			//id
			if(!string.IsNullOrEmpty(id)) {
                _builder.Append("<th class=\"fieldid\">");
                _builder.Append(id);
                _builder.Append(":<br />");
            }

            _builder.Append("<th class=\"fieldtitle\">");
            this.CutName(fieldName);
            _builder.Append("</th>");

            _builder.Append("</tr>");
            _builder.Append("</table>");
        }// end method


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void PrintTextbox(string id, string type)
        {
            // Supplies the default column classes; for example, PrintTextbox("x", "text") writes
            // <input id="x" class="text col-12 m-1 m-auto">.
            this.PrintTextbox(id, type, "col-12 m-1 m-auto");
        }// end method


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void PrintTextbox(string id, string type, string className)
        {
            _builder.Append("<input id=\"");
            _builder.Append(id);
            _builder.Append("\" class=\"");
            // Here type is not an HTML type attribute; it becomes the first class name, followed
            // by className.
            _builder.Append(type);
            _builder.Append(" ");
            _builder.Append(className);
            _builder.Append("\">");
        }// end method


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CutName(string name) => CutName(_builder, name);

        /// <summary>
        /// Converts camelCase identifiers to readable labels.
        /// e.g. "CustomerVat" → "Customer Vat".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void CutName(StringBuilder builder, string name)
        {
            // Tracks whether the previous character was uppercase, so that a run of capitals stays
            // together.
            bool isSpaceBefore = false;

            for(int i = 0; i < name.Length; i++) {
                char c = name[i];
                if(char.IsUpper(c)) {
                    if(!isSpaceBefore && i > 0) builder.Append(' ');
                    isSpaceBefore = true;
                } else {
                    isSpaceBefore = false;
                }

                builder.Append(c);
            }
        }// end method


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ConfirmButton()
        {
            // The emitted id is whatever GetIdentifier returns for the BtConfirm base name, not
            // the constant itself.
            string btId = _namer.GetIdentifier("var", "", BtConfirm);
            
            _builder.Append(@"<div class=""col-12 centered"">" + "\r\n");
            _builder.Append(@"<button id=""");
			_builder.Append(btId);
			// type="button" stops the button from submitting the form by itself.
			_builder.Append(@""" class=""btn btn-primary"" type=""button"">Save</button>" + "\r\n");
            _builder.Append("</div>");
        }// end method

		
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ErrorSection()
        {
            string btId = _namer.GetIdentifier("var", "", SpanMessage);

            _builder.Append("<div class=\"resultfield\">");
            // The span is written empty, and its id is the namer's result for SpanMessage.
            _builder.Append("<span class=\"message-item\" id=\"");
            _builder.Append(btId);
            _builder.Append("\"></span>");
			_builder.Append("</div>" + "\r\n");
		}// end method
    }// end class
}// end namespace
