/*
 * Holds the state needed while one function body is compiled: a stack of nested block contexts,
 * the foreach cursors currently open, and lookups that try the function first and then its module.
 * Blocks must be paired: StartBlock pushes an entry and EndBlock pops it. EndBlock also records in
 * LastBlockReturned whether the closed block ended in an unconditional return. Variable names are
 * looked up in the function's variables and then in the module form's variables. Constants,
 * packages, tables and form element identifiers of the shape "id.property" are resolved against
 * the module context and the shared compiled system.
 */
using Velvizo.Execution.Compiling.Deployment;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Server;
using Velvizo.Execution.SyntaxTree.Assistance;
using Velvizo.Execution.SyntaxTree.Blocks;
using Velvizo.Extensibility.Operation;
using Velvizo.Execution.Lexing;
using Velvizo.CommonUI.Reference;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Compiling.Main
{
    public sealed class FunctionCompileContext : ICompileContext
    {
        public CompiledFunction Compiling { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public ModuleCompileContext ModuleContext { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public Function Function { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public ContextType ContextType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        /// <summary>
        /// Open foreach cursors, keyed by cursor name. AddCursor uses Dictionary.Add, so a second
        /// cursor with the same name throws until RemoveCursor drops the first.
        /// </summary>
        private readonly Dictionary<string, CompiledForeachTable> _cursors;
        /// <summary>
        /// Holds one entry per open block, with the innermost block on top. Members that call Peek
        /// or Pop throw InvalidOperationException when the stack is empty, so they need an
        /// enclosing StartBlock.
        /// </summary>
        private readonly Stack<BlockCompileContext> _blockStack;
        /// <summary>
        /// EndBlock sets this to the ReturnReached flag of the block just closed, and StartBlock
        /// clears it.
        /// </summary>
        public bool LastBlockReturned { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FunctionCompileContext(CompiledFunction compiling, ModuleCompileContext moduleContext, Function function, ContextType type)
        {
            _cursors = new Dictionary<string, CompiledForeachTable>();
            _blockStack = new Stack<BlockCompileContext>();

            Compiling = compiling;
            ModuleContext = moduleContext;
            Function = function;
            ContextType = type;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartBlock(BlockTypes type)
        {
            // Break or skip is allowed in a loop block and in any block nested inside one. For
            // example, an if block started while a while block is on top inherits true through
            // CanBreakOrSkip.
            bool canBreakOrSkip = IsBlockBreakSkip(type) || CanBreakOrSkip;
            _blockStack.Push(new BlockCompileContext { BlockType = type, CanBreakOrSkip = canBreakOrSkip });
            // A new block has not returned yet, so a flag left by an earlier sibling block is
            // cleared.
            LastBlockReturned = false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsBlockBreakSkip(BlockTypes type)
        {
            if (type == BlockTypes.WhileBlock || type == BlockTypes.ForBlock || type == BlockTypes.ForeachBlock)
            {
                return true;
            }
            return false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EndBlock()
        {
            // The flag is read before Pop so the closing block's result reaches the caller. The
            // parent block's own ReturnReached is not changed here.
            LastBlockReturned = _blockStack.Peek().ReturnReached;
            _blockStack.Pop();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CurrentlyUnreacheable()
        {
            // This becomes true once NotifyUnconditionalReturn has marked the innermost block,
            // meaning later statements in that block cannot run.
            return _blockStack.Peek().ReturnReached;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void NotifyUnconditionalReturn()
        {
            // Only the innermost block is marked; enclosing blocks keep their own flags.
            _blockStack.Peek().ReturnReached = true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetConstantValue(string name, out Cell value)
        {
            // Function-level constants are checked first, so they shadow module constants with the
            // same name.
            if (Compiling.Constants.TryGetValue(name, out value))
            {
                return true;
            }
            if (ModuleContext.Compiling.Constants.TryGetValue(name, out value))
            {
                return true;
            }
            return false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetElementIdentifier(string identifier, out ElementIdentifier info)
        {
            var form = ModuleContext.Compiling.Form;
            // The lookup fails when the module has no form, or when the identifier lacks an
            // "id.property" shape. It also fails when the element id is not on the form, or when
            // "valuekey" is used on an element type that does not take it.
            if (form == null || !ParseElementProperty(identifier, out string elementId, out string propertyName) || !form.ElementIds.TryGetValue(elementId, out HtmlElementType type) || !VerifyValueKey(propertyName, type))
            {
                info = null;
                return false;
            }
            // Cases are checked in a fixed order: valuekey, then text property, then attribute,
            // then Other. A name that is both a text property and an attribute therefore resolves
            // as Text, and any remaining property name becomes Other.
            if (propertyName == "valuekey")
            {
                info = new ElementIdentifier { ElementId = elementId, IdentifierType = ElementIdentifierType.ValueKey, ElementType = type };
                return true;
            }
            if (HtmlReference.ElementHasTextProperty(type, propertyName))
            {
                info = new ElementIdentifier { ElementId = elementId, IdentifierType = ElementIdentifierType.Text, ElementType = type };
                return true;
            }
            if (HtmlReference.ElementContainsAttribute(type, propertyName))
            {
                info = new ElementIdentifier { ElementId = elementId, Attribute = propertyName, IdentifierType = ElementIdentifierType.Attribute };
                return true;
            }
            info = new ElementIdentifier { ElementId = elementId, Attribute = propertyName, IdentifierType = ElementIdentifierType.Other, ElementType = type };
            return true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool VerifyValueKey(string propertyName, HtmlElementType type)
        {
            // Only the property name "valuekey" is restricted; every other property name passes
            // this check.
            return propertyName != "valuekey" || TypeAcceptsValueKey(type);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TypeAcceptsValueKey(HtmlElementType type)
        {
            // Only Select and Input elements accept valuekey.
            return type == HtmlElementType.Select || type == HtmlElementType.Input;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ParseElementProperty(string identifier, out string elementId, out string propertyName)
        {
            // The identifier is split at the first dot, so "name.value.x" gives element "name" and
            // property "value.x". A leading dot gives an empty element id. A missing dot or a dot
            // in the last position fails.
            int idx = identifier.IndexOf('.');
            if (idx >= 0 && idx < identifier.Length - 1)
            {
                elementId = identifier.Substring(0, idx);
                propertyName = identifier.Substring(idx + 1);
                return true;
            }
            elementId = "";
            propertyName = "";
            return false;
        }
        public SyntaxTree.Assistance.ReadingErrors Errors { [MethodImpl(MethodImplOptions.NoInlining)] get => ModuleContext.Module.Errors; }
        public CompiledSystem System { [MethodImpl(MethodImplOptions.NoInlining)] get => ModuleContext.System; }
        public string CurrentPackageName { [MethodImpl(MethodImplOptions.NoInlining)] get => ModuleContext.Module.PackageName; }
        public long CurrentPackageId { [MethodImpl(MethodImplOptions.NoInlining)] get => ModuleContext.Module.PackageId; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ContainsEvent(string identifier)
        {
            return ModuleContext.ContainsEvent(identifier);
        }
        public string CurrentModuleName { [MethodImpl(MethodImplOptions.NoInlining)] get => ModuleContext.Module.Name; }
        public long CurrentModuleId { [MethodImpl(MethodImplOptions.NoInlining)] get => ModuleContext.Module.Id; }

        public bool CanBreakOrSkip
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Outside any block this returns false instead of letting Peek throw on the empty
                // stack.
                return _blockStack.Count > 0 && _blockStack.Peek().CanBreakOrSkip;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetTableId(Descriptor descriptor, out long tableId)
        {
            // Only descriptors with a module name and no tail resolve to a table id; every failure
            // reports tableId 0.
            if (!string.IsNullOrEmpty(descriptor.Tail))
            {
                //We do not accept tails here
                tableId = 0;
                return false;
            }
            if (string.IsNullOrEmpty(descriptor.ModuleName))
            {
                //We do not accept bare package names here
                tableId = 0;
                return false;
            }
            if (string.IsNullOrEmpty(descriptor.PackageName))
            {
                // A descriptor with no package name is looked up in the current module's package.
                return TryGetTableId(ModuleContext.CurrentPackageName, descriptor.ModuleName, out tableId);
            }
            return TryGetTableId(descriptor.PackageName, descriptor.ModuleName, out tableId);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetTableId(string identifier, out long tableId)
        {
            // If Descriptor.TryParse rejects the string, the method fails with tableId 0.
            if (Descriptor.TryParse(identifier, out Descriptor descriptor))
            {
                return TryGetTableId(descriptor, out tableId);
            }
            tableId = 0;
            return false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryGetTableId(string packageName, string tableName, out long tableId)
        {
            // The package is found by name in the shared compiled system, and the table is then
            // found by name inside that package.
            if (ModuleContext.System.Packages.TryGetValue(packageName, out CompiledPackage package))
            {
                return package.TryGetTableId(tableName, out tableId);
            }
            tableId = 0;
            return false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetCursor(string cursorName, out CompiledForeachTable cursor)
        {
            return _cursors.TryGetValue(cursorName, out cursor);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddCursor(CompiledForeachTable cursor)
        {
            _cursors.Add(cursor.CursorName, cursor);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveCursor(string variableName)
        {
            _cursors.Remove(variableName);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ContainsCursor(string cursorName)
        {
            return _cursors.ContainsKey(cursorName);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetVariable(string name, out int id, out bool local)
        {
            // Function variables are checked before form variables, so a local hides a form
            // variable with the same name. The local flag tells the caller which of the two tables
            // the id indexes.
            if (TryGetLocalVariable(name, out id))
            {
                local = true;
                return true;
            }
            if (TryGetInstanceVariable(name, out id))
            {
                local = false;
                return true;
            }
            local = false;
            id = 0;
            return false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CompileVariable(IToken token, out int id, out bool local)
        {
            string name = token.Text;
            if (!TryGetVariable(name, out id, out local))
            {
                // Records an undeclared-variable error at the token and returns false; id and
                // local keep the zero values set by TryGetVariable.
                string message = string.Format(Resources.UndeclaredVariableFormat, name);
                Errors.Add(token, message);
                return false;
            }
            return true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryGetLocalVariable(string name, out int id)
        {
            return Compiling.Variables.TryGetRow(name, out id);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryGetInstanceVariable(string name, out int id)
        {
            // A module without a form has no instance variables, so every name fails here.
            if (CompileForm == null)
            {
                id = 0;
                return false;
            }
            return CompileForm.FormVariables.TryGetRow(name, out id);
        }
        public CompiledFormSection CompileForm
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return ModuleContext.Compiling.Form;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IdentifierDefinedInCurrentLevel(string name)
        {
            // Only the function's own variables and constants count. A name already used at module
            // level can therefore still be declared inside the function.
            return Compiling.Variables.Contains(name) || Compiling.Constants.ContainsName(name);
        }
    }
}
