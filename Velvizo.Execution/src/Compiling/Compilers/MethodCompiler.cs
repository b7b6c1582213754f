/*
 * Compiles a method call on a form element into either a statement or an expression. The element
 * member's attribute name is looked up in one of two static tables of factory delegates.
 * TryCompileStatement and TryCompileExpression first use IsMethod to confirm that the call
 * resolves to an element identifier of type Other while a form is being compiled. Only then do
 * they build an instance that holds the context, the call and the resolved member. The instance
 * picks a per-member compiler from the tables, checks the argument count and element-type support,
 * records problems in the context's error list, and asks that compiler for output. Both tables are
 * built lazily on first lookup and are shared by every instance. An unknown name or a short
 * argument list is reported as an error rather than thrown, and produces an error statement or a
 * zero literal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;

namespace Velvizo.Execution.Compiling.Compilers
{
    /// <summary>
    /// A short-lived instance exists for exactly one resolved call. The static Try methods create
    /// it only after IsMethod succeeds, so every instance method may assume that _member is
    /// non-null.
    /// </summary>
    internal sealed class MethodCompiler
    {
        /// <summary>
        /// Supplies the error list that every diagnostic in this class is written to, and is passed
        /// on to the per-member compilers.
        /// </summary>
        private readonly FunctionCompileContext _context;
        /// <summary>
        /// The call being compiled. Its Parameters count drives the argument check, and its
        /// FirstToken is where every error is anchored.
        /// </summary>
        private readonly FunctionCall _call;
        /// <summary>
        /// The identifier the call resolved to. Its Attribute is the case-sensitive key into the
        /// lookup tables, and its ElementType is handed to the chosen compiler.
        /// </summary>
        private readonly ElementIdentifier _member;

        /// <summary>
        /// Bundles the four per-call inputs, so that every entry in the two lookup tables can share
        /// one delegate signature. A fresh instance is built for each lookup.
        /// </summary>
        public sealed class CompilerParameters
        {
            /// <summary>
            /// The element type taken from the resolved member; some compilers check it against
            /// what they support.
            /// </summary>
            public HtmlElementType Type { get; set; }
            public FunctionCompileContext Context { get; set; }
            public FunctionCall Call { get; set; }
            /// <summary>
            /// The same identifier held in _member. Some factories read only its ElementId from
            /// here.
            /// </summary>
            public ElementIdentifier Identifier { get; set; }
        }

        /// <summary>
        /// Entry point for a call used as a statement. It returns false, leaving compiled null and
        /// adding no error, when the call is not a method on a form element, so the caller can try
        /// other interpretations.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryCompileStatement(FunctionCompileContext context, FunctionCall call,
            out Deployment.Statements.ICompiledStatement compiled)
        {
            // IsMethod must succeed first, because it is what resolves the member that the
            // constructor needs.
            if (IsMethod(context, call, out var member))
            {
                MethodCompiler compiler = new MethodCompiler(context, call, member);
                // Once the call is recognised, the result is true even when compilation reported
                // errors, because CompileStatement then returns an error statement instead of
                // null.
                compiled = compiler.CompileStatement();
                return true;
            }
            // The out parameter must be assigned on every path; null here means the call was not
            // handled at all.
            compiled = null;
            return false;
        }

        /// <summary>
        /// Entry point for a call used as a value, mirroring TryCompileStatement. Only names in the
        /// function table can succeed here. A procedure name reaches the unknown-member error
        /// instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryCompileExpression(FunctionCompileContext context, FunctionCall call,
            out Deployment.Expressions.ICompiledExpression compiled)
        {
            if (IsMethod(context, call, out var member))
            {
                MethodCompiler compiler = new MethodCompiler(context, call, member);
                // True is returned even on failure, with compiled set to a zero literal, so
                // callers need not null-check a recognised call.
                compiled = compiler.CompileExpression();
                return true;
            }
            compiled = null;
            return false;
        }

        /// <summary>
        /// Stores the per-call state only. All lookups and checks happen later in CompileStatement
        /// or CompileExpression.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MethodCompiler(FunctionCompileContext context, FunctionCall call, ElementIdentifier member)
        {
            _context = context;
            _call = call;
            _member = member;
        }

        /// <summary>
        /// Decides whether a call targets a member of a form element. It needs a form under
        /// compilation, an identifier that the context can resolve, and an identifier type of
        /// Other.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsMethod(FunctionCompileContext context, FunctionCall call, out ElementIdentifier member)
        {
            // Assigned up front because the && chain may stop at the CompileForm check, before
            // TryGetElementIdentifier ever sets the out value.
            member = null;
            // Short-circuit order matters: member is only dereferenced after
            // TryGetElementIdentifier has succeeded and filled it.
            return context.CompileForm != null && context.TryGetElementIdentifier(call.Identifier, out member) &&
                   member.IdentifierType == ElementIdentifierType.Other;
        }

        /// <summary>
        /// Builds a statement for the member. Procedures compile directly. A function used in
        /// statement position has its value compiled and wrapped in a VoidAssignment, so the result
        /// is discarded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ICompiledStatement CompileStatement()
        {
            HtmlElementType type = _member.ElementType;
            // GetMethodCompiler searches the procedure table before the function table, so a name
            // in both would resolve to the procedure.
            IMethodCompiler compiler = GetMethodCompiler(type);
            // When too few arguments were given, the chosen compiler is never asked to compile,
            // and it never sees the short argument list.
            if (VerifyParameters(type, compiler))
            {
                if (compiler is IStatementCompiler statement)
                    return statement.Compile();
                // Example: a function-table name such as cellvalue, called without using its
                // result, lands here rather than in the statement branch.
                if (compiler is IFunctionCompiler function)
                    return new Compiling.Deployment.Statements.VoidAssignment() { Expression = function.CompileExpression() };
            }
            // Reached when verification fails, or when the chosen compiler implements neither
            // interface.
            return new CompiledErrorStatement();
        }

        /// <summary>
        /// Builds an expression for the member, consulting only the function table; procedures have
        /// no value to return.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Deployment.Expressions.ICompiledExpression CompileExpression()
        {
            HtmlElementType type = _member.ElementType;
            var compiler = GetFunctionCompiler(type);
            // Too many arguments still compiles, because VerifyParameters only returns false for
            // too few; the extra-argument error stays in the error list.
            if (VerifyParameters(type, compiler))
                return compiler.CompileExpression();
            // A zero literal stands in for the failed expression, so the surrounding expression
            // can still be built while the error is reported.
            return new Deployment.Expressions.CompiledLiteral(0);
        }

        /// <summary>
        /// Checks the argument count against the compiler's MinParameters and MaxParameters, and
        /// whether it accepts the element type. Each failed check adds an error. The result only
        /// gates on the minimum: with min 2 and max 3, four arguments add an error but return true,
        /// while one argument adds an error and returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool VerifyParameters(HtmlElementType type, IMethodCompiler compiler)
        {
            int parameters = _call.Parameters.Count;
            int min = compiler.MinParameters;
            int max = compiler.MaxParameters;
            // Both bounds are inclusive, so a count equal to min or max passes.
            if (parameters < min || parameters > max)
                AddParameterCountError(parameters, min, max);
            // An unsupported element type is reported but does not block compilation; only the
            // count against the minimum decides the return value.
            if (!compiler.AcceptsElementType)
                AddElementTypeError(type);
            return parameters >= min;
        }

        /// <summary>
        /// Chooses one of three wordings for a count error, all anchored at the call's first token.
        /// It is only called when the count is outside min..max, so at least one branch always
        /// applies.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddParameterCountError(int parameters, int min, int max)
        {
            // A fixed count uses the context's dedicated mismatch error. Example: min = max = 2
            // with 3 given calls AddParameterCountMismatch(token, 2, 3).
            if (min == max)
                _context.Errors.AddParameterCountMismatch(_call.FirstToken, min, parameters);
            else if (parameters < min)
            {
                // Example: min 1, max 3, 0 given produces "1 parameters expected, but only 0
                // given."
                string message = $"{min} parameters expected, but only {parameters} given.";
                _context.Errors.Add(_call.FirstToken, message);
            }
            else if (parameters > max)
            {
                // Example: min 1, max 3, 5 given produces "No more than 3 parameters expected, but
                // 5 given."
                string message = $"No more than {max} parameters expected, but {parameters} given.";
                _context.Errors.Add(_call.FirstToken, message);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddElementTypeError(HtmlElementType type)
        {
            // Names both the member and the element type, so the message shows which pairing is
            // unsupported.
            string message = $"Attribute '{_member.Attribute}' not supported by {type.ToString()}.";
            _context.Errors.Add(_call.FirstToken, message);
        }

        /// <summary>
        /// Builds the table of statement-producing members on first use. Later calls find it
        /// already set and do nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PopulateProcedures()
        {
            // The null check makes the build happen once; the table is kept in a static field and
            // reused by every later instance.
            if (_procedures == null)
            {
                // Keys are matched exactly with the default string comparer, so members must be
                // written in this lower case form. A duplicate key would make the collection
                // initializer throw when the table is built.
                _procedures = new Dictionary<string, Func<CompilerParameters, IStatementCompiler>>
                {
                    { "addcells", AddCells },
                    { "addrows", AddRows },
                    { "clearcells", ClearCellContents },
                    { "deleterow", DeleteRow },
                    { "deletecell", DeleteCell },
                    { "insertrow", InsertRow },
                    { "cellsetattribute", SetCellAttribute },
                    { "cellsetelement", SetCellElement },
                    { "cellsetelementattribute", SetCellElementAttribute },
                    { "cellsetinput", SetCellInput },
                    { "cellsetselect", SetCellSelect },
                    { "cellsetvalue", SetCellValue },
                    { "cellsetchecked", SetCellChecked },
                    { "rowsetattribute", SetRowAttribute },
                    { "swaprows", SwapRows },
                    { "setpin", SetPin },
                    { "subscribecellfocus", SubscribeCellFocus },
                    { "subscribecellblur", SubscribeCellBlur },
                    { "subscribecellsearch", SubscribeCellSearch },
                    { "subscribeelementclick", SubscribeElementClick },
                    { "unsubscribecellfocus", UnsubscribeCellFocus },
                    { "unsubscribecellblur", UnsubscribeCellBlur },
                    { "unsubscribecellsearch", UnsubscribeCellSearch },
                    { "unsubscribeelementclick", UnsubscribeElementClick },
                    { "autofreetextallow", AutocompleteAllowFreeText },
                    { "autofreetextdisallow", AutocompleteDisableFreeText },
                    { "autoclear", AutocompleteClear },
                    { "autoadditem", AutocompleteAddItem },
                    { "autocompletesetvalue", AutocompleteSetValue },
                    { "comboclear", ComboClear },
                    { "comboadditem", ComboAddItem },
                    { "compload", LoadMethod },
                    { "compgrid", LoadGridMethod },
                    { "compappend", AppendMethod },
                    { "compinsert", InsertMethod },
                    { "compremove", RemoveMethod },
                    { "compclear", ClearMethod },
                    { "compmessage", ComponentMessage },
                    { "focus", FocusMethod },
                    { "cellfocus", CellFocusMethod },
                    { "setattribute", SetAttributeMethod },
                    { "removeattribute", RemoveAttributeMethod },
                    { "addclass", AddClass },
                    { "removeclass", RemoveClass },
                    { "addattribute", AddAttributeMethod }
                };
            }
        }

        /// <summary>
        /// Builds the table of value-producing members on first use, in the same way as
        /// PopulateProcedures.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PopulateFunctions()
        {
            if (_functions == null)
            {
                // These names work both as expressions and, via the VoidAssignment wrapping in
                // CompileStatement, as statements.
                _functions = new Dictionary<string, Func<CompilerParameters, IFunctionCompiler>>
                {
                    { "cellvalue", CellValue },
                    { "cellchecked", CellChecked },
                    { "cellvaluekey", CellValueKey },
                    { "childrencount", ChildrenCount },
                    { "getrowcells", GetRowCells },
                    { "getpin", GetPin },
                    { "getattribute", GetAttribute },
                    { "hasattribute", HasAttribute },
                    { "hasclass", HasClass }
                };
            }
        }
    
        /// <summary>
        /// Resolves the member name for statement use by trying the procedure table and then the
        /// function table. The matching factory is invoked with the current call's parameters, so
        /// it returns a new compiler each time.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private IMethodCompiler GetMethodCompiler(HtmlElementType type)
        {
            // Both tables must exist before either lookup, since this method reads both and each
            // is built lazily.
            PopulateProcedures();
            PopulateFunctions();
            if (_procedures.TryGetValue(_member.Attribute, out var procedure))
            {
                var parameters = CreateParameters(type);
                return procedure(parameters);
            }
            // Fallback for function names used as statements; CompileStatement later wraps the
            // result so that the value is discarded.
            if (_functions.TryGetValue(_member.Attribute, out var function))
            {
                var parameters = CreateParameters(type);
                return function(parameters);
            }
            // No table knows the name. The error is recorded here, and VerifyParameters will still
            // run against the returned placeholder compiler.
            string message = $"Unknown member function '{_member.Attribute}'.";
            _context.Errors.Add(_call.FirstToken, message);
            // A placeholder compiler is returned instead of null, so the caller's verification and
            // type checks can run unchanged.
            return new ErrorStatementCompiler();
        }

        /// <summary>
        /// Packs the instance's state and the element type into a new CompilerParameters object for
        /// a factory delegate.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private CompilerParameters CreateParameters(HtmlElementType type)
        {
            return new CompilerParameters()
            {
                Type = type,
                Context = _context,
                Call = _call,
                Identifier = _member
            };
        }

        /// <summary>
        /// Resolves the member name for expression use against the function table only. Unknown
        /// names get the same error as in GetMethodCompiler.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private IFunctionCompiler GetFunctionCompiler(HtmlElementType type)
        {
            PopulateFunctions();
            if (_functions.TryGetValue(_member.Attribute, out var function))
            {
                // Builds the same object that CreateParameters returns, inline.
                var parameters = new CompilerParameters()
                {
                    Type = type,
                    Context = _context,
                    Call = _call,
                    Identifier = _member
                };
                return function(parameters);
            }
            string message = $"Unknown member function '{_member.Attribute}'.";
            _context.Errors.Add(_call.FirstToken, message);
            // The placeholder is returned as an IFunctionCompiler, so CompileExpression can verify
            // it and fall back to its zero literal.
            return new ErrorStatementCompiler();
        }

        /// <summary>
        /// Each factory below adapts the shared CompilerParameters to the constructor of one
        /// concrete compiler. The table keys listed above select which factory runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler AutocompleteClear(CompilerParameters parameters)
        {
            return new AutocompleteClearCompiler(parameters.Type, parameters.Context, parameters.Call,
                parameters.Identifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler AutocompleteAddItem(CompilerParameters parameters)
        {
            return new AutocompleteAddItemCompiler(parameters.Type, parameters.Context, parameters.Call,
                parameters.Identifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler AutocompleteSetValue(CompilerParameters parameters)
        {
            return new AutocompleteSetValueCompiler(parameters.Type, parameters.Context, parameters.Call,
                parameters.Identifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler InsertRow(CompilerParameters parameters)
        {
            return new InsertRowCompiler(parameters.Type, parameters.Context, parameters.Call,
                parameters.Identifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler DeleteRow(CompilerParameters parameters)
        {
            return new DeleteRowCompiler(parameters.Type, parameters.Context, parameters.Call,
                parameters.Identifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler DeleteCell(CompilerParameters parameters)
        {
            return new DeleteCellCompiler(parameters.Type, parameters.Context, parameters.Call,
                parameters.Identifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler AddRows(CompilerParameters parameters)
        {
            return new AddRowsCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler SwapRows(CompilerParameters parameters)
        {
            return new SwapRowsCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler SetPin(CompilerParameters parameters)
        {
            return new SetPinCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier);
        }

        /// <summary>
        /// The subscribe and unsubscribe factories all build SubscribeCellCompiler. The event name
        /// string selects the event, and the final flag is true to subscribe and false to
        /// unsubscribe.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler SubscribeCellFocus(CompilerParameters parameters)
        {
            return new SubscribeCellCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier,
                "focus", true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler SubscribeCellBlur(CompilerParameters parameters)
        {
            return new SubscribeCellCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier,
                "blur", true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler SubscribeCellSearch(CompilerParameters parameters)
        {
            return new SubscribeCellCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier,
                "search", true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler SubscribeElementClick(CompilerParameters parameters)
        {
            return new SubscribeCellCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier,
                "click", true);
        }

        /// <summary>
        /// Same compiler and event name as SubscribeCellFocus; only the false flag turns this into
        /// an unsubscribe.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler UnsubscribeCellFocus(CompilerParameters parameters)
        {
            return new SubscribeCellCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier,
                "focus", false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler UnsubscribeCellBlur(CompilerParameters parameters)
        {
            return new SubscribeCellCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier,
                "blur", false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler UnsubscribeCellSearch(CompilerParameters parameters)
        {
            return new SubscribeCellCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier,
                "search", false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler UnsubscribeElementClick(CompilerParameters parameters)
        {
            return new SubscribeCellCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier,
                "click", false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler SetRowAttribute(CompilerParameters parameters)
        {
            return new SetRowAttributeCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler AddCells(CompilerParameters parameters)
        {
            return new AddCellsCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier);
        }

        /// <summary>
        /// Shares SetCellAttributeCompiler with SetCellElementAttribute; the false flag here
        /// selects the cell variant rather than the element variant.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler SetCellAttribute(CompilerParameters parameters)
        {
            return new SetCellAttributeCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler ClearCellContents(CompilerParameters parameters)
        {
            return new ClearCellContentsCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler SetCellInput(CompilerParameters parameters)
        {
            return new SetCellInputCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler SetCellElement(CompilerParameters parameters)
        {
            return new SetCellElementCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler SetCellSelect(CompilerParameters parameters)
        {
            return new SetCellSelectCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier);
        }

        /// <summary>
        /// Reached by the cellsetelementattribute key; the true flag selects the element variant of
        /// SetCellAttributeCompiler.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler SetCellElementAttribute(CompilerParameters parameters)
        {
            return new SetCellAttributeCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler SetCellValue(CompilerParameters parameters)
        {
            return new SetCellValueCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler SetCellChecked(CompilerParameters parameters)
        {
            return new SetCellCheckedCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IFunctionCompiler CellValue(CompilerParameters parameters)
        {
            return new CellValueCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IFunctionCompiler CellChecked(CompilerParameters parameters)
        {
            return new CellCheckedCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IFunctionCompiler CellValueKey(CompilerParameters parameters)
        {
            return new CellValueKeyCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier);
        }

        /// <summary>
        /// The autofreetextallow key passes false to AutocompleteRestrictCompiler, and
        /// autofreetextdisallow passes true, so the flag means that free text is restricted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler AutocompleteAllowFreeText(CompilerParameters parameters)
        {
            return new AutocompleteRestrictCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler AutocompleteDisableFreeText(CompilerParameters parameters)
        {
            return new AutocompleteRestrictCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler ComboClear(CompilerParameters parameters)
        {
            return new ComboClearCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler ComboAddItem(CompilerParameters parameters)
        {
            return new ComboAddItemCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier);
        }

        /// <summary>
        /// The compload, compappend, compinsert and compgrid keys all build ComponentLoadCompiler.
        /// They pass the identifier's ElementId instead of the whole identifier, and differ only in
        /// their ComponentLoadType value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler LoadMethod(CompilerParameters parameters)
        {
            return new ComponentLoadCompiler(parameters.Type, parameters.Context, parameters.Call,
                parameters.Identifier.ElementId, ComponentLoadType.Load);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler ComponentMessage(CompilerParameters parameters)
        {
            return new ComponentMessageCompiler(parameters.Type, parameters.Context, parameters.Call,
                parameters.Identifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler AppendMethod(CompilerParameters parameters)
        {
            return new ComponentLoadCompiler(parameters.Type, parameters.Context, parameters.Call,
                parameters.Identifier.ElementId, ComponentLoadType.Append);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler InsertMethod(CompilerParameters parameters)
        {
            return new ComponentLoadCompiler(parameters.Type, parameters.Context, parameters.Call,
                parameters.Identifier.ElementId, ComponentLoadType.Insert);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler RemoveMethod(CompilerParameters parameters)
        {
            return new RemoveCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier);
        }

        /// <summary>
        /// ClearCompiler gets only the element type and identifier, because it is built without
        /// access to the call or context.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler ClearMethod(CompilerParameters parameters)
        {
            return new ClearCompiler(parameters.Type, parameters.Identifier);
        }

        /// <summary>
        /// ChildrenCountCompiler likewise gets only the element type and identifier, with no call
        /// or context.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IFunctionCompiler ChildrenCount(CompilerParameters parameters)
        {
            return new ChildrenCountCompiler(parameters.Type, parameters.Identifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IFunctionCompiler GetRowCells(CompilerParameters parameters)
        {
            return new RowCellsCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IFunctionCompiler GetPin(CompilerParameters parameters)
        {
            return new GetPinCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler LoadGridMethod(CompilerParameters parameters)
        {
            return new ComponentLoadCompiler(parameters.Type, parameters.Context, parameters.Call,
                parameters.Identifier.ElementId, ComponentLoadType.Grid);
        }

        /// <summary>
        /// FocusCompiler receives only the identifier, neither the element type nor the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler FocusMethod(CompilerParameters parameters)
        {
            return new FocusCompiler(parameters.Identifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler CellFocusMethod(CompilerParameters parameters)
        {
            return new CellFocusCompiler(parameters.Type, parameters.Context, parameters.Call, parameters.Identifier);
        }

        /// <summary>
        /// The attribute and class factories from here on pass the whole CompilerParameters object
        /// through, instead of unpacking its properties.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler SetAttributeMethod(CompilerParameters parameters)
        {
            return new SetAttributeCompiler(parameters);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler RemoveAttributeMethod(CompilerParameters parameters)
        {
            return new RemoveAttributeCompiler(parameters);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler AddAttributeMethod(CompilerParameters parameters)
        {
            return new AddAttributeCompiler(parameters);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IFunctionCompiler GetAttribute(CompilerParameters parameters)
        {
            return new GetAttributeCompiler(parameters);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IFunctionCompiler HasAttribute(CompilerParameters parameters)
        {
            return new HasAttributeCompiler(parameters);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IFunctionCompiler HasClass(CompilerParameters parameters)
        {
            return new HasClassCompiler(parameters);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler AddClass(CompilerParameters parameters)
        {
            return new AddClassCompiler(parameters);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IStatementCompiler RemoveClass(CompilerParameters parameters)
        {
            return new RemoveClassCompiler(parameters);
        }
        
        /// <summary>
        /// Maps each procedure name to a factory for a statement compiler. It stays null until
        /// PopulateProcedures first runs, and is then shared by every instance.
        /// </summary>
        private static Dictionary<string, Func<CompilerParameters, IStatementCompiler>> _procedures;
        /// <summary>
        /// Maps each function name to a factory for a function compiler. It stays null until
        /// PopulateFunctions first runs, and both GetMethodCompiler and GetFunctionCompiler read
        /// it.
        /// </summary>
        private static Dictionary<string, Func<CompilerParameters, IFunctionCompiler>> _functions;
    }
}
