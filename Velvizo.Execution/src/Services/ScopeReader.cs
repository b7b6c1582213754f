/*
 * Works out which functions, constants, variables and cursors are visible at a character position
 * in module or form source. BuildRegularScope, IsCursorScope and IsFieldScope parse the source
 * into _module on first use and reuse it until ClearResults. BuildRegularScope fills the four
 * public lists through one shared name set, so each name is recorded once and the category
 * processed first claims it. IsCursorScope and IsFieldScope search the same parsed module for the
 * construct enclosing the position instead of filling lists.
 */
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Parsing;
using Velvizo.Execution.SyntaxTree.Assistance;
using Velvizo.Execution.SyntaxTree.Blocks;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.SyntaxTree.Statements;
using System;
using System.Collections.Generic;

namespace Velvizo.Execution.Services
{
    public sealed class ScopeReader
    {
        private readonly string _source;
        /// <summary>
        /// Caret offset into _source. Every scope test compares token character indexes against it.
        /// </summary>
        private readonly int _position;
        private readonly string _moduleName;
        private readonly bool _isForm;
        /// <summary>
        /// Parsed result, null until ParseIfNeeded runs and null again after ClearResults.
        /// </summary>
        private Module _module;

        /// <summary>
        /// The lists only grow until ClearResults. A second BuildRegularScope without clearing
        /// starts a fresh name set and appends the same names again.
        /// </summary>
        public List<ConstantDeclaration> Constants { get; private set; }
        public List<Function> Functions { get; private set; }
        public List<string> Variables { get; private set; }
        public List<IFieldStatement> Cursors { get; private set; }

        public ScopeReader(string source, int position, string moduleName, bool isForm)
        {
            Constants = new List<ConstantDeclaration>();
            Functions = new List<Function>();
            Variables = new List<string>();
            Cursors = new List<IFieldStatement>();
            _source = source;
            _position = position;
            _moduleName = moduleName;
            _isForm = isForm;
        }

        /// <summary>
        /// The order of these steps sets precedence. Function names and the enclosing function's
        /// locals come first, then enclosing event locals, module constants, module variables and
        /// form parameters. A later step never re-adds a name already taken.
        /// </summary>
        public void BuildRegularScope()
        {
            ParseIfNeeded();
            var set = new HashSet<string>();
            ProcessFunctions(set, _module);
            ProcessEvents(set, _module);
            ProcessModuleConstants(set, _module);
            ProcessFormVariables(set, _module);
            ProcessFormParameters(set, _module);
        }

        private void ParseIfNeeded()
        {
            if (_module == null)
            {
                Parse();
            }
        }

        /// <summary>
        /// Both branches fill _module through an out argument. The form section is a local object
        /// that ParseForm receives and that is not kept afterwards.
        /// </summary>
        private void Parse()
        {
            var parser = new Parser(0, "", 0, _moduleName, new Language());
            if (_isForm)
            {
                var section = new CompiledFormSection();
                parser.ParseForm(_source, section, out _module);
            }
            else
            {
                parser.ParseModule(_source, out _module);
            }
        }

        /// <summary>
        /// Works on the raw text alone, so it neither needs nor triggers parsing.
        /// </summary>
        public TextSectionType CurrentSectionType()
        {
            var freeText = new FreeTextDetector(_source, _position);
            return freeText.GetCurrentSectionType();
        }

        private void ProcessFunctions(HashSet<string> set, Module module)
        {
            foreach (var function in module.Functions.Values)
            {
                ProcessFunction(set, function);
            }
        }

        /// <summary>
        /// Locals of the enclosing function are added before the function's own name. So a
        /// parameter sharing that name takes it into Variables, and the function is then left out
        /// of Functions.
        /// </summary>
        private void ProcessFunction(HashSet<string> set, Function function)
        {
            if (FunctionContainsSelection(function))
            {
                AddFunctionInScope(set, function);
            }
            if (!set.Contains(function.Identifier))
            {
                set.Add(function.Identifier);
                Functions.Add(function);
            }
        }

        /// <summary>
        /// A function without a body contributes nothing here, although FunctionContainsSelection
        /// accepts it for any position after its name.
        /// </summary>
        private void AddFunctionInScope(HashSet<string> set, Function function)
        {
            if (function.Body != null)
            {
                foreach (var parameter in function.Parameters)
                {
                    ProcessFunctionParameter(set, parameter);
                }
                foreach (var statement in function.Body.Statements)
                {
                    ProcessStatement(set, statement);
                }
            }
        }

        private void ProcessFunctionParameter(HashSet<string> set, IParameter parameter)
        {
            if (!set.Contains(parameter.Name))
            {
                set.Add(parameter.Name);
                Variables.Add(parameter.Name);
            }
        }

        private void ProcessEvents(HashSet<string> set, Module module)
        {
            foreach (var ev in module.Events.Values)
            {
                ProcessEvent(set, ev);
            }
        }

        private void ProcessEvent(HashSet<string> set, Event ev)
        {
            if (FunctionContainsSelection(ev.FunctionBody))
            {
                AddEventInScope(set, ev);
            }
        }

        private void AddEventInScope(HashSet<string> set, Event ev)
        {
            foreach (var evParameter in ev.Parameters)
            {
                AddEventParameter(set, evParameter.TokenName.Text);
            }
            foreach (var statement in ev.FunctionBody.Body.Statements)
            {
                ProcessStatement(set, statement);
            }
        }

        private void AddEventParameter(HashSet<string> set, string text)
        {
            if (!set.Contains(text))
            {
                set.Add(text);
                Variables.Add(text);
            }
        }

        /// <summary>
        /// Only the body's direct statements are examined, and other statement kinds are ignored.
        /// Nested cursors are reached only through ProcessFieldStatement.
        /// </summary>
        private void ProcessStatement(HashSet<string> set, IStatement statement)
        {
            if (statement is ConstantDeclaration cnstDecl)
            {
                ProcessFunctionConstant(set, cnstDecl);
            }
            else if (statement is VariablesDeclaration varDecl)
            {
                ProcessFunctionVariables(set, varDecl);
            }
            else if (statement is IFieldStatement cursor)
            {
                ProcessFieldStatement(set, cursor);
            }
        }

        /// <summary>
        /// True when the name token starts before the position and the body, if any, has not ended
        /// before it. For example, with the name at 10 and the last character at 80, positions 11
        /// through 80 are inside, while 10 and 81 are not.
        /// </summary>
        private bool FunctionContainsSelection(Function function)
        {
            return function.TokenName.CharIndex < _position && (function.Body == null || !(function.LastCharIndex < _position));
        }

        private void ProcessFunctionVariables(HashSet<string> set, VariablesDeclaration declaration)
        {
            foreach (var entry in declaration.Variables)
            {
                if (!set.Contains(entry.VariableName))
                {
                    set.Add(entry.VariableName);
                    Variables.Add(entry.VariableName);
                }
            }
        }

        private void ProcessFunctionConstant(HashSet<string> set, ConstantDeclaration constant)
        {
            if (!set.Contains(constant.Identifier))
            {
                set.Add(constant.Identifier);
                Constants.Add(constant);
            }
        }

        private void ProcessFieldStatement(HashSet<string> set, IFieldStatement cursor)
        {
            // Child cursors are visited only when this cursor was added. A cursor that is out of
            // scope or already named in the set hides its children.
            if (CursorWithinScope(cursor) && !set.Contains(cursor.CursorName))
            {
                set.Add(cursor.CursorName);
                Cursors.Add(cursor);
                foreach (var innerCursor in cursor.ChildStatements)
                {
                    if (innerCursor is IFieldStatement fieldStatement)
                    {
                        ProcessFieldStatement(set, fieldStatement);
                    }
                }
            }
        }

        /// <summary>
        /// The test is exclusive at the first token and inclusive at the closing token. With the
        /// first token at 20 and the closing token at 60, positions 21 through 60 count.
        /// </summary>
        private bool CursorWithinScope(IFieldStatement cursor)
        {
            return CursorStartsBeforeCurrentPosition(cursor) && CursorEndsAfterCurrentPosition(cursor);
        }

        private bool CursorStartsBeforeCurrentPosition(IFieldStatement cursor)
        {
            return cursor.FirstToken.CharIndex < _position;
        }

        private bool CursorEndsAfterCurrentPosition(IFieldStatement cursor)
        {
            return cursor.ClosingToken.CharIndex >= _position;
        }

        private void ProcessModuleConstants(HashSet<string> set, Module module)
        {
            foreach (var constant in module.Constants.Values)
            {
                // Null entries in the module's constant table are skipped.
                if (constant != null && !set.Contains(constant.Identifier))
                {
                    set.Add(constant.Identifier);
                    Constants.Add(constant);
                }
            }
        }

        private void ProcessFormVariables(HashSet<string> set, Module module)
        {
            foreach (var varDecl in module.VariableDeclarations)
            {
                foreach (var variable in varDecl.Variables)
                {
                    var variableName = variable.VariableName;
                    if (!set.Contains(variableName))
                    {
                        set.Add(variableName);
                        Variables.Add(variableName);
                    }
                }
            }
        }

        private void ProcessFormParameters(HashSet<string> set, Module module)
        {
            // Form parameters may be absent, in which case nothing is added.
            if (module.FormParameters != null)
            {
                foreach (var token in module.FormParameters.Values)
                {
                    var variableName = token.Text;
                    if (!set.Contains(variableName))
                    {
                        set.Add(variableName);
                        Variables.Add(variableName);
                    }
                }
            }
        }

        /// <summary>
        /// Dropping _module makes the next query parse _source again.
        /// </summary>
        public void ClearResults()
        {
            _module = null;
            Constants.Clear();
            Functions.Clear();
            Variables.Clear();
            Cursors.Clear();
        }

        /// <summary>
        /// Each function is tried only if it has a body and contains the position. The first match
        /// ends the search, and fieldStatement is null when no function matches.
        /// </summary>
        public bool IsCursorScope(string word, out IFieldStatement fieldStatement)
        {
            ParseIfNeeded();
            foreach (var function in _module.IterateAllFunctions())
            {
                if (function.Body != null && FunctionContainsSelection(function) && FindCursor(word, function.Body.Statements, out fieldStatement))
                {
                    return true;
                }
            }
            fieldStatement = null;
            return false;
        }

        /// <summary>
        /// Only the first in-scope cursor among the statements is considered. If its name differs,
        /// the result of searching its children is returned and later siblings are not checked.
        /// </summary>
        private bool FindCursor(string word, IEnumerable<IStatement> statements, out IFieldStatement fieldStatement)
        {
            foreach (var statement in statements)
            {
                if (statement is IFieldStatement cursor && CursorWithinScope(cursor))
                {
                    if (cursor.CursorName == word)
                    {
                        fieldStatement = cursor;
                        return true;
                    }
                    else
                    {
                        return FindCursor(word, cursor.ChildStatements, out fieldStatement);
                    }
                }
            }
            fieldStatement = null;
            return false;
        }

        /// <summary>
        /// Functions are checked before events. tableIdentifier is the empty string, not null, when
        /// nothing matches.
        /// </summary>
        public bool IsFieldScope(out string tableIdentifier)
        {
            ParseIfNeeded();
            foreach (var function in _module.Functions.Values)
            {
                if (IsFieldScope(function, out tableIdentifier))
                {
                    return true;
                }
            }
            foreach (var ev in _module.Events.Values)
            {
                if (IsFieldScope(ev.FunctionBody, out tableIdentifier))
                {
                    return true;
                }
            }
            tableIdentifier = "";
            return false;
        }

        /// <summary>
        /// SyntaxTools.GetInnerScope picks the scope at _position, and only a field statement
        /// result yields a table identifier. Functions that do not contain the position, or whose
        /// body is missing or empty, are rejected first.
        /// </summary>
        private bool IsFieldScope(Function function, out string tableIdentifier)
        {
            if (FunctionContainsSelection(function) && function.Body != null && function.Body.Statements.Count > 0)
            {
                if (SyntaxTools.GetInnerScope(function.Body, _position) is IFieldStatement fieldStatement)
                {
                    tableIdentifier = fieldStatement.TableIdentifier;
                    return true;
                }
            }
            tableIdentifier = "";
            return false;
        }
    }
}
