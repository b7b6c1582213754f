/*
 * Loads a compiled module into a page element as a child component, driven by RunLoad (clear, then
 * insert at position 0) or by RunInsert at a chosen position. RunInsert builds the component's
 * virtual document, registers it with the document controller, fills its parameter variables,
 * sends insert and style deltas, and finally runs the module's load code. The number returned by
 * registration is kept in _prefix and shared by later steps: it is the insert delta's
 * ContentPrefix and the current child while styles and the load code run. The steps must keep this
 * order, since each one uses what the one before it set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Globalization;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
    /// <summary>
    /// Each instance holds one module, one target element and one parameter list, and its fields
    /// change on each RunInsert call.
    /// </summary>
    internal sealed class ComponentLoadRunner
    {
        private readonly IExecutionContext _context;
        private readonly string _componentElementId;
        private readonly string _originalElementId;
        private readonly CompiledModule _form;
        private readonly List<ICompiledExpression> _parameters;

        /// <summary>
        /// Set by CreateVirtualDocument; it is null until RunInsert starts.
        /// </summary>
        private VirtualDocument _document;
        /// <summary>
        /// Result of RegisterChildDocument, used as this component's current-child value and as the
        /// insert delta's ContentPrefix.
        /// </summary>
        private int _prefix;
        /// <summary>
        /// Holds the controller's current child while the load code runs, so PopDocumentPrefix can
        /// restore it.
        /// </summary>
        private int _previousPrefix;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ComponentLoadRunner(IExecutionContext context, string elementId, string originalElementId, CompiledModule form, List<ICompiledExpression> parameters)
        {
            _context = context;
            _componentElementId = elementId;
            _originalElementId = originalElementId;
            _form = form;
            _parameters = parameters;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task RunLoad()
        {
            // The target element is emptied first, so a full load replaces its contents rather
            // than adding to them.
            ClearContents();
            await RunInsert(0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task RunInsert(int index)
        {
            CreateVirtualDocument();
            // Registration must come after CreateVirtualDocument, because it needs the new
            // document, and before the insert delta, which carries _prefix.
            RegisterChildDocument();
            await PassVariableValues();
            LoadComponentInDiv(index);
            await RunOnLoadIfAvailable();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearContents()
        {
            var controller = _context.GetDocumentController();
            controller.Apply(new DeltaClearContents { Target = new ElementTarget(_componentElementId) });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateVirtualDocument()
        {
            // Variable storage is sized from the form's variable count, so the parameter ids set
            // later must fall inside it.
            _document = Cloner.Clone(_form.Form.DocumentTemplate);
            _document.InitializeVariables(_form.Form.FormVariables.Count);
            _document.OnAfterLoadPending = _form.HasAfterLoadEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RegisterChildDocument()
        {
            var controller = _context.GetDocumentController();
            _prefix = controller.RegisterChildDocument(_document);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task PassVariableValues()
        {
            var receiver = _form.Form.ParameterVariableIds.Count;
            var sender = _parameters.Count;
            // The counts are checked before any parameter expression runs. For example, 2 declared
            // parameter ids and 3 passed expressions throw an ArgumentException built from 2 and
            // 3.
            VerifyParameterCount(receiver, sender);
            // Expressions are awaited one at a time, in order, with the caller's current child
            // still active. Value i is stored under ParameterVariableIds[i].
            for (int i = 0; i < _parameters.Count; i++)
            {
                await PassParameter(i);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void VerifyParameterCount(int receiver, int sender)
        {
            if (receiver != sender)
            {
                throw new ArgumentException(string.Format(Messages.Default.ComponentPassedWrongNumberOfParameters, receiver, sender));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadComponentInDiv(int index)
        {
            // The template's first child node must be a VirtualElement; otherwise the cast throws.
            var componentBody = (VirtualElement)_document.ChildNodes[0];
            StoreParentInformation();
            InsertComponentAction(componentBody, index);
            InsertComponentStyles();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StoreParentInformation()
        {
            var controller = _context.GetDocumentController();
            // This is read before the prefix is pushed, so it records the calling document as the
            // parent.
            _document.ParentDocumentId = controller.CurrentChild;
            _document.ParentElementId = _originalElementId;
            _document.ParentTargetId = _componentElementId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InsertComponentAction(VirtualElement componentBody, int index)
        {
            // The body's tag is replaced with a span before it is sent in the insert delta.
            componentBody.TagName = HtmlConstants.SpanTag;
            var delta = new DeltaInsertComponent { Target = new ElementTarget(_componentElementId), Node = componentBody, ContentPrefix = _prefix, OnAfterLoad = _form.HasAfterLoadEvent, Position = index };
            _context.GetDocumentController().Apply(delta);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InsertComponentStyles()
        {
            foreach (var style in _form.Form.Styles)
            {
                // A style the controller already reports as loaded is skipped, so it is not added
                // again.
                if (!StyleAlreadyLoaded(style.StyleId))
                {
                    InsertComponentStyle(style);
                    EditStyleAttribute(style);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool StyleAlreadyLoaded(long styleId)
        {
            var controller = _context.GetDocumentController();
            return controller.StyleLoaded(styleId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InsertComponentStyle(Blocks.CompiledStyleReference style)
        {
            var action = new DeltaComponentStyle { Target = new ElementTarget(_componentElementId), HRef = BuildStyleComponentHRef(style), StyleId = style.StyleId };
            var controller = _context.GetDocumentController();
            var previous = controller.CurrentChild;
            // The style delta is applied with this component as the current child, and the
            // previous child is restored afterwards.
            controller.SetCurrentChild(_prefix);
            controller.Apply(action);
            controller.SetCurrentChild(previous);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string BuildStyleComponentHRef(Blocks.CompiledStyleReference style)
        {
            // The href is built by joining the package name and the style name between fixed
            // constants.
            return HtmlConstants.JsPrefix + style.PackageName + HtmlConstants.JsBlob + style.StyleName + HtmlConstants.JsSuffix;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EditStyleAttribute(Blocks.CompiledStyleReference style)
        {
            // Invariant culture keeps the digits plain. For example, StyleId 42 gives
            // HtmlConstants.StyleId followed by "42".
            var attributeName = HtmlConstants.StyleId + style.StyleId.ToString(CultureInfo.InvariantCulture);
            var action = new DeltaEditAttribute { Target = new ElementTarget(_componentElementId), Attribute = attributeName, Value = Constants.StyleAttribute };
            _context.GetDocumentController().Apply(action);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task PassParameter(int index)
        {
            var id = _form.Form.ParameterVariableIds[index];
            var value = await _parameters[index].Execute(_context);
            _document.Variables.SetVariable(id, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PushDocumentPrefix()
        {
            var controller = _context.GetDocumentController();
            // Only one saved value is kept, so pushes on the same runner cannot nest.
            _previousPrefix = controller.CurrentChild;
            controller.SetCurrentChild(_prefix);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PopDocumentPrefix()
        {
            var controller = _context.GetDocumentController();
            controller.SetCurrentChild(_previousPrefix);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task RunOnLoadIfAvailable()
        {
            // The load code runs with the component's prefix as the current child, and the
            // caller's prefix is restored after it finishes.
            PushDocumentPrefix();
            await _form.ExecuteLoad(_context);
            PopDocumentPrefix();
        }
    }
}
