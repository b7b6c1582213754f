/*
 * Checks a compiled form section against its module and fills in the section's element-id and
 * form-variable tables. Compile runs four steps in a fixed order. It rejects parameters on a main
 * form, maps each element id in the document template to its element type, registers form
 * parameters and then declared variables as form variables, and checks the accept-button id. The
 * accept-button check reads the element ids collected earlier, so it must stay last. Problems are
 * added to the module's errors and checking continues. Most are reported at the module's first
 * token; duplicate variable names are reported at the offending token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.SyntaxTree.Blocks;
using Velvizo.Execution.SyntaxTree.Statements;
using Velvizo.Execution.Server.VirtualDom;
namespace Velvizo.Execution.Compiling.Compilers
{
    internal sealed class FormElementsCompiler
    {
        private readonly CompiledFormSection _form;
        private readonly Module _module;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FormElementsCompiler(CompiledFormSection form, Module module)
        {
            _form = form;
            _module = module;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Compile()
        {
            VerifyMainParameters();
            CollectElementIds();
            CollectVariables();
            VerifyAcceptButton();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void VerifyMainParameters()
        {
            if (_form.MainForm && HasParameters())
            {
                _module.Errors.Add(_module.FirstToken, Resources.FormParameters);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool HasParameters()
        {
            // A null FormParameters and an empty value list both count as having no parameters.
            return _module.FormParameters != null && _module.FormParameters.Values.Count > 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CollectElementIds()
        {
            foreach (var pair in _form.DocumentTemplate.Map)
            {
                var id = pair.Key;
                var set = pair.Value;
                CollectId(id, set);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CollectId(string id, HashSet<VirtualElement> set)
        {
            // An id shared by several elements is reported once, but one element from the set is
            // still registered. HashSet enumeration order is unspecified, so which element is
            // registered is not fixed.
            if (set.Count > 1)
            {
                var message = string.Format(Resources.RepeatedElementId, id);
                _module.Errors.Add(_module.FirstToken, message);
            }
            var element = set.First();
            if (element != null)
            {
                AddElementId(id, element);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddElementId(string id, VirtualElement element)
        {
            // Only elements whose type can be resolved go into ElementIds. An unsupported tag is
            // reported by tag name and its id is left out. An accept button pointing at that id
            // then also fails VerifyAcceptButton.
            if (element.TryGetElementType(out var tagType))
            {
                _form.ElementIds.Add(id, tagType);
                return;
            }

            var message = string.Format(Resources.UnabledSupportForElement, element.TagName);
            _module.Errors.Add(_module.FirstToken, message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CollectVariables()
        {
            // Parameters are registered before declarations. When a declared variable reuses a
            // parameter's name, the declaration is the one reported as a duplicate.
            CollectParameterVariables();
            CollectVariableDeclarations();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CollectParameterVariables()
        {
            if (_module.FormParameters != null)
            {
                foreach (var token in _module.FormParameters.Values)
                {
                    ProcessParameter(token);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CollectVariableDeclarations()
        {
            foreach (var declare in _module.VariableDeclarations)
            {
                ProcessVariableDeclare(declare);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessParameter(Lexing.IToken token)
        {
            if (AddFormVariable(token.Text, token, out var variableId))
            {
                // Only parameters record their variable id, in parameter order, in the module
                // form's ParameterVariableIds. A duplicate parameter gets no id and is skipped
                // here.
                _module.Form.ParameterVariableIds.Add(variableId);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessVariableDeclare(VariablesDeclaration declare)
        {
            foreach (var variable in declare.Variables)
            {
                // Declared variables are registered only for the duplicate-name check and their
                // ids are discarded.
                AddFormVariable(variable.VariableName, variable.TokenName, out _);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AddFormVariable(string variableName, Lexing.IToken token, out int variableId)
        {
            // A repeated name gets a duplicate-name error at the given token and an id of 0. The
            // first registration keeps its id.
            if (_form.FormVariables.Contains(variableName))
            {
                _module.Errors.AddDuplicateName(token);
                variableId = 0;
                return false;
            }

            variableId = _form.FormVariables.Add(variableName);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void VerifyAcceptButton()
        {
            var acceptButtonId = GetAcceptButtonId();
            // A missing, empty or whitespace attribute means no accept button, so nothing is
            // checked. Otherwise the id must be one that CollectElementIds registered.
            if (!string.IsNullOrWhiteSpace(acceptButtonId) && !_form.ElementIds.ContainsKey(acceptButtonId))
            {
                _module.Errors.Add(_module.FirstToken, Resources.UnknownElementIdOnAccept);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetAcceptButtonId()
        {
            var value = "";
            // Only the template's first child node is consulted, and only when it is an element.
            // In every other case the id is empty.
            if (_form.DocumentTemplate.ChildNodes.Count > 0)
            {
                if (_form.DocumentTemplate.ChildNodes[0] is VirtualElement formTag)
                {
                    value = formTag.GetAttributeValue("data-acceptbutton");
                }
            }
            return value;
        }
    }
}
