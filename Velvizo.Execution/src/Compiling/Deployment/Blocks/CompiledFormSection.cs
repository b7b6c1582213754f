using System;
using System.Collections.Generic;
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Compilers.Common;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Compiling.Deployment.Blocks {
    /// <summary>
    /// Represents a section of a form.
    /// </summary>
    [Serializable]
    public sealed class CompiledFormSection {
        /// <summary>
        /// The name of the form event run after the page loads.
        /// </summary>
        public const string AfterLoadEvent = "onLoad";
        /// <summary>
        /// Gets or sets the static HTML that does not to be compiled.
        /// </summary>
        /// <value>The static HTML.</value>
        public string StaticHtml { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this section is the main form.
        /// </summary>
        /// <value><c>true</c> if the section is the main form; otherwise, <c>false</c>.</value>
        public bool MainForm { get; set; }
        /// <summary>
        /// Gets or sets the title of the form.
        /// </summary>
        /// <value>A string.</value>
        public string Title { get; set; }
        /// <summary>
        /// Gets or sets the favicon of the form as a url string.
        /// </summary>
        /// <value>A string.</value>
        public string Favicon { get; set; }
        /// <summary>
        /// Gets or sets the document model template.
        /// </summary>
        /// <value>A <see cref="VirtualDocument" />.</value>
        public VirtualDocument DocumentTemplate { get; set; }
        /// <summary>
        /// Gets or sets the list of events in the form section.
        /// </summary>
        /// <value>An <see cref="IndexedList{CompiledEvent}"/>.</value>
        public IndexedList<CompiledEvent> Events { get; private set; }
        /// <summary>
        /// Gets or sets the dictionary of element types by element identifier.
        /// </summary>
        /// <value>The index of element types.</value>
        public Dictionary<string, HtmlElementType> ElementIds { get; private set; }
        /// <summary>
        /// Gets or sets the list of CSS stylesheets.
        /// </summary>
        /// <value>The style sheets.</value>
        public List<CompiledStyleReference> Styles { get; private set; }


        /// <summary>
        /// Gets or sets the variables used in the form.
        /// </summary>
        /// <value>A <see cref="VariablesTable"/>.</value>
        public VariablesTable FormVariables { get; private set; }
        /// <summary>
        /// Gets or sets the list of variable identifiers considered parameters for the form.
        /// </summary>
        /// <value>A list of integers.</value>
        public List<int> ParameterVariableIds { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CompiledFormSection" /> class.
        /// </summary>
        public CompiledFormSection() {
            // All collections start empty and the setters are private, so callers fill these same
            // instances rather than replace them.
            Events = new IndexedList<CompiledEvent>();
            ElementIds = new Dictionary<string, HtmlElementType>();
            Styles = new List<CompiledStyleReference>();
            // Ids in ParameterVariableIds refer to this table, which numbers its variables from 1.
            FormVariables = new VariablesTable();
            ParameterVariableIds = new List<int>();
        }

        /// <summary>
        /// Gets the parameters signature.
        /// </summary>
        /// <returns>A <see cref="CompiledSignature"/>.</returns>
        public CompiledSignature GetParametersSignature() {
            // A form signature never returns a value; only its parameters come from the section.
            CompiledSignature signature = new CompiledSignature { ReturnsValue = false };
            // Parameter order follows this list, so reordering it changes how callers' arguments
            // line up.
            foreach (int paramVariableId in ParameterVariableIds) {
                // Every id here must have been added to FormVariables, otherwise GetName throws
                // and the signature cannot be built.
                string name = FormVariables.GetName(paramVariableId);
                SignatureParameterIn parameter = new SignatureParameterIn { Name = name, VariableId = paramVariableId };
                signature.Parameters.Add(parameter);
            }
            return signature;
        }
    }
}
