/*
 * Builds the source text of a data-entry form for one table by writing into the context's shared
 * StringBuilder in a fixed order. The constructor resolves every function and variable name once
 * through the namer, so each function definition and each call site emitted later use the same
 * identifier. Build clears the builder and then runs the private emitters in order: parameters,
 * event handlers, save functions, then validation and after-save functions. Each entry step adds
 * its own content through a controller that receives the same context that owns the builder. A
 * final pass replaces each DataEntryTokens.ENTRY occurrence with EntryStepFunctions.Entry.
 */
using Velvizo.ModelerEngine.Designers.Main;
using Velvizo.ModelerEngine.Tables;
using System;
using System.Collections.Generic;
using System.Text;

namespace Velvizo.ModelerEngine.Designers.DataEntry
{
    /// <summary>
    /// Holds no output of its own: all text goes to the context's CodeBuilder, so a second Build
    /// call overwrites the first result instead of adding to it.
    /// </summary>
    public sealed class DataEntrySourceBuilder
    {
        /// <summary>
        /// Table reference used after DataEntryTokens.IN in the load loop and in both save loops;
        /// it is fixed once in the constructor from the base table's preview.
        /// </summary>
        public string TableIdentifier { get; }

        /// <summary>
        /// Resolves every name up front, so a definition such as the _confirmInsert function and
        /// the call to it in the confirm handler cannot end up with different identifiers.
        /// _btConfirm and _isNew use the Local and Reserved kinds, while every step function uses
        /// Root.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DataEntrySourceBuilder(DataEntryContext context)
        {
            _context = context;
            _parameters = context.Parameters;
            _namer = context.Namer;
            _table = context.Table;
            _preview = context.BuildContext.GetTablePreview(context.Parameters.BaseTableId);
            TableIdentifier = GetBaseTableIdentifier(context.BuildContext, _preview);
            _cursorName = _namer.GetStandardCursor();
            _builder = context.CodeBuilder;

            _btConfirm = _namer.GetIdentifier(ReservedIdentifier.Local, "", EntryStepFunctions.Confirm);
            _isNew = _namer.GetIdentifier(ReservedIdentifier.Reserved, "", "isNew");

            _setDefaultValues = GetFunction(EntryStepFunctions.SetDefaultValues);
            _loadData = GetFunction(EntryStepFunctions.LoadData);
            _confirmInsert = GetFunction(EntryStepFunctions.ConfirmInsert);
            _validateInsert = GetFunction(EntryStepFunctions.ValidateInsert);
            _saveInsert = GetFunction(EntryStepFunctions.SaveInsert);
            _afterInsert = GetFunction(EntryStepFunctions.AfterInsert);
            _confirmUpdate = GetFunction(EntryStepFunctions.ConfirmUpdate);
            _validateUpdate = GetFunction(EntryStepFunctions.ValidateUpdate);
            _saveUpdate = GetFunction(EntryStepFunctions.SaveUpdate);
            _afterUpdate = GetFunction(EntryStepFunctions.AfterUpdate);
            _clearError = GetFunction(EntryStepFunctions.ClearError);
            _showError = GetFunction(EntryStepFunctions.ShowError);
            _showMessage = GetFunction(EntryStepFunctions.ShowMessage);
            _disablePKfields = GetFunction(EntryStepFunctions.DisablePKFields);
        }

        /// <summary>
        /// Every step-function name goes through here with the Root kind and an empty second
        /// argument; only the requested name differs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string GetFunction(string requested) =>
            _namer.GetIdentifier(ReservedIdentifier.Root, "", requested);

        /// <summary>
        /// Returns TABLE_PREFIX plus the name when the table belongs to the package being built.
        /// Otherwise it returns PACKAGE_PREFIX, the package's entry from ListPackages, DOT and the
        /// table name. The package map is fetched only in that second case.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string GetBaseTableIdentifier(
            IObjectBuildContext context,
            TablePreview preview)
        {
            if (context.CurrentPackageId == preview.PackageId)
                return DataEntryTokens.TABLE_PREFIX + preview.Name;
            var map = context.ListPackages();
            return DataEntryTokens.PACKAGE_PREFIX + map[preview.PackageId] + DataEntryTokens.DOT + preview.Name;
        }

        /// <summary>
        /// The call order is the layout of the output, because every emitter appends to the same
        /// builder. Moving a call moves its text: Additions must come before END_EVENTS to land in
        /// the events section, and SetDefaultValues through AfterUpdate are written after it. The
        /// ENTRY replacement runs on the finished string, so it also reaches text written by step
        /// controllers.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string Build()
        {
            _builder.Clear();
            _builder.AppendLine(DataEntryTokens.DATAENTRY);
            _builder.AppendLine();
            Parameters();
            _builder.AppendLine(DataEntryTokens.OBJECT);
            _builder.AppendLine();
            OnLoadEvent();
            ConfirmEvent();
            ConfirmUpdate();
            ConfirmInsert();
            ShowMessages();
            LoadData();
            SaveInsert();
            SaveUpdate();
            Additions();
            _builder.AppendLine(DataEntryTokens.END_EVENTS);
            _builder.AppendLine();
            SetDefaultValues();
            ValidateInsert();
            ValidateUpdate();
            AfterInsert();
            AfterUpdate();
            return _builder
                .ToString()
                .Replace(DataEntryTokens.ENTRY, EntryStepFunctions.Entry);
        }

        /// <summary>
        /// Writes PIB, _isNew, then CSB before each primary-key variable, and ends with PFE. For
        /// example, with key fields Id and Line the line reads PIB, isNew, CSB, Id's variable, CSB,
        /// Line's variable, PFE. A table with no key fields gets only the flag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Parameters()
        {
            _builder.Append(DataEntryTokens.PIB);
            _builder.Append(_isNew);
            foreach (var field in PrimaryKeyFields())
            {
                var variableName = _context.GetFieldVariableName(field);
                _builder.Append(DataEntryTokens.CSB);
                _builder.Append(variableName);
            }
            _builder.AppendLine(DataEntryTokens.PFE);
            _builder.AppendLine();
        }

        /// <summary>
        /// Lazy iterator, so it re-reads the table on each call. Its order is the enumeration order
        /// of Fields.Values, which also sets the order of the parameters, the where clause and the
        /// key assignments.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private IEnumerable<TableInfo.FieldInfo> PrimaryKeyFields()
        {
            var table = _table;
            foreach (TableInfo.FieldInfo field in table.Fields.Values)
                if (table.IsFieldInPrimaryKey(field.FieldNbr))
                    yield return field;
        }

        /// <summary>
        /// The flag is computed once and used both for the call inside the handler and for writing
        /// the function that call names. Both must agree: if they differed, the generated code
        /// would call an undefined function or define an unused one. That function is written after
        /// the handler's END, outside the handler.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnLoadEvent()
        {
            var disablePKfields = HasPrimaryKeyFieldsToDisable();
            _builder.AppendLine(DataEntryTokens.ONLOAD);
            PopulateInputBoxes(disablePKfields);
            OnLoadEventSequence();
            FocusFirstElement();
            _builder.AppendLine(DataEntryTokens.END);
            _builder.AppendLine();
            if (disablePKfields)
                DisablePrimaryKeyFields();
        }

        /// <summary>
        /// Writes an if on _isNew: new records call _setDefaultValues, existing ones call
        /// _loadData. Only in that else branch, and only when the flag is set, it also calls
        /// _disablePKfields, so key inputs are disabled only when an existing record is loaded.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void PopulateInputBoxes(bool disablePKfields)
        {
            Indent(1);
            _builder.Append(DataEntryTokens.IF);
            _builder.Append(_isNew);
            _builder.AppendLine(DataEntryTokens.BEGIN);
            Indent(2);
            _builder.Append(_setDefaultValues);
            _builder.AppendLine(DataEntryTokens.PCC);
            Indent(1);
            _builder.AppendLine(DataEntryTokens.ELSE);
            Indent(2);
            _builder.Append(_loadData);
            _builder.AppendLine(DataEntryTokens.PCC);
            if (disablePKfields)
            {
                Indent(2);
                _builder.Append(_disablePKfields);
                _builder.AppendLine(DataEntryTokens.PCC);
            }
            Indent(1);
            _builder.AppendLine(DataEntryTokens.END);
        }

        /// <summary>
        /// Returns true on the first step the filter yields and stops there, so NeedDisableOnUpdate
        /// is not evaluated for the remaining steps.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool HasPrimaryKeyFieldsToDisable()
        {
            foreach (var step in GetDisableUpdateFields())
                return true;
            return false;
        }
        /// <summary>
        /// Yields the steps whose controller reports NeedDisableOnUpdate. Sequence order is kept,
        /// and a fresh GetController call is made per step on every enumeration.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private IEnumerable<IEntryStep> GetDisableUpdateFields()
        {
            foreach (var step in _parameters.Sequence)
            {
                if (step.GetController(_context).NeedDisableOnUpdate())
                    yield return step;
            }
        }
        /// <summary>
        /// Writes the body of the _disablePKfields function by letting each qualifying step's
        /// controller emit its own DisableOnUpdate content between the header and END.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DisablePrimaryKeyFields()
        {
            _builder.Append(DataEntryTokens.FUNCTION);
            _builder.Append(_disablePKfields);
            _builder.AppendLine(DataEntryTokens.FUNCTION_BEGIN);
            foreach (var step in GetDisableUpdateFields())            
                step.GetController(_context).DisableOnUpdate();            
            _builder.AppendLine(DataEntryTokens.END);
            _builder.AppendLine();
        }

        /// <summary>
        /// Only the first step in the sequence gets a Focus call; with an empty sequence nothing is
        /// written.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void FocusFirstElement()
        {
            if (_parameters.Sequence.Count > 0)
                _parameters.Sequence[0].GetController(_context).Focus();
        }

        /// <summary>
        /// Each step's OnLoad content lands inside the load handler, after the new/existing branch
        /// and before the focus call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnLoadEventSequence()
        {
            foreach (var step in _parameters.Sequence)
                step.GetController(_context).OnLoad();
        }

        /// <summary>
        /// Click handler for the confirm button: it branches on _isNew to _confirmInsert or
        /// _confirmUpdate. The two ENDs close the if and then the handler.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ConfirmEvent()
        {
            _builder.Append(DataEntryTokens.ONCLICK);
            _builder.Append(_btConfirm);
            _builder.AppendLine(DataEntryTokens.ONCLICK_END);
            Indent(1);
            _builder.Append(DataEntryTokens.IF);
            _builder.Append(_isNew);
            _builder.AppendLine(DataEntryTokens.BEGIN);
            Indent(2);
            _builder.Append(_confirmInsert);
            _builder.AppendLine(DataEntryTokens.PCC);
            Indent(1);
            _builder.AppendLine(DataEntryTokens.ELSE);
            Indent(2);
            _builder.Append(_confirmUpdate);
            _builder.AppendLine(DataEntryTokens.PCC);
            Indent(1);
            _builder.AppendLine(DataEntryTokens.END);
            _builder.AppendLine(DataEntryTokens.END);
            _builder.AppendLine();
        }

        /// <summary>
        /// Writes the update confirm function: a RETRY line, then a condition that runs
        /// _validateUpdate and then _saveUpdate. On success it calls _clearError and _afterUpdate;
        /// otherwise it calls _showError ending with FALSE_END.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ConfirmUpdate()
        {
            _builder.Append(DataEntryTokens.FUNCTION);
            _builder.Append(_confirmUpdate);
            _builder.AppendLine(DataEntryTokens.FUNCTION_BEGIN);
            Indent(1);
            _builder.AppendLine(DataEntryTokens.RETRY);

            Indent(1);
            _builder.Append(DataEntryTokens.IF_VALID_UPDATE);
            _builder.Append(_validateUpdate);
            _builder.Append(DataEntryTokens.THEN);
            _builder.Append(_saveUpdate);
            _builder.AppendLine(DataEntryTokens.PCC_THEN);
            Indent(2);
            _builder.Append(_clearError);
            _builder.AppendLine(DataEntryTokens.PCC);
            Indent(2);
            _builder.Append(_afterUpdate);
            _builder.AppendLine(DataEntryTokens.PCC);
            Indent(1);
            _builder.AppendLine(DataEntryTokens.ELSE);
            Indent(2);
            _builder.Append(_showError);
            _builder.AppendLine(DataEntryTokens.FALSE_END);
            Indent(1);
            _builder.AppendLine(DataEntryTokens.END);
            _builder.AppendLine(DataEntryTokens.END);
            _builder.AppendLine();
        }

        /// <summary>
        /// Same shape as ConfirmUpdate but with the insert names. It adds one line, _isNew followed
        /// by INSERT_FALSE, between clearing the error and calling _afterInsert.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ConfirmInsert()
        {
            _builder.Append(DataEntryTokens.FUNCTION);
            _builder.Append(_confirmInsert);
            _builder.AppendLine(DataEntryTokens.FUNCTION_BEGIN);
            Indent(1);
            _builder.AppendLine(DataEntryTokens.RETRY);

            Indent(1);
            _builder.Append(DataEntryTokens.IF_VALID_INSERT);
            _builder.Append(_validateInsert);
            _builder.Append(DataEntryTokens.THEN);
            _builder.Append(_saveInsert);
            _builder.AppendLine(DataEntryTokens.PCC_THEN);
            Indent(2);
            _builder.Append(_clearError);
            _builder.AppendLine(DataEntryTokens.PCC);
            Indent(2);
            _builder.Append(_isNew);
            _builder.AppendLine(DataEntryTokens.INSERT_FALSE);
            Indent(2);
            _builder.Append(_afterInsert);
            _builder.AppendLine(DataEntryTokens.PCC);
            Indent(1);
            _builder.AppendLine(DataEntryTokens.ELSE);
            Indent(2);
            _builder.Append(_showError);
            _builder.AppendLine(DataEntryTokens.FALSE_END);
            Indent(1);
            _builder.AppendLine(DataEntryTokens.END);
            _builder.AppendLine(DataEntryTokens.END);
            _builder.AppendLine();
        }

        /// <summary>
        /// Writes three functions that share strParam, the local name resolved from
        /// DataEntryLayoutBuilder.SpanMessage. _showError and _showMessage use their own header
        /// tokens, TO_SHOW_ERROR and TO_SHOW_MESSAGE, in place of FUNCTION_BEGIN. _clearError and
        /// _showMessage end with the same SHOW__CLEAR_END line.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ShowMessages()
        {
            var strParam = _namer.GetIdentifier(ReservedIdentifier.Local, "", DataEntryLayoutBuilder.SpanMessage);

            _builder.Append(DataEntryTokens.FUNCTION);
            _builder.Append(_showError);
            _builder.AppendLine(DataEntryTokens.TO_SHOW_ERROR);
            Indent(1);
            _builder.Append(strParam);
            _builder.AppendLine(DataEntryTokens.SHOW_ERROR_TEXT);
            Indent(1);
            _builder.Append(strParam);
            _builder.AppendLine(DataEntryTokens.SHOW_ERROR_MSG);
            _builder.AppendLine(DataEntryTokens.END);
            _builder.AppendLine();

            _builder.Append(DataEntryTokens.FUNCTION);
            _builder.Append(_clearError);
            _builder.AppendLine(DataEntryTokens.FUNCTION_BEGIN);
            Indent(1);
            _builder.Append(strParam);
            _builder.AppendLine(DataEntryTokens.CLEAR_ERROR_TEXT);
            Indent(1);
            _builder.Append(strParam);
            _builder.AppendLine(DataEntryTokens.SHOW__CLEAR_END);
            _builder.AppendLine(DataEntryTokens.END);
            _builder.AppendLine();

            _builder.Append(DataEntryTokens.FUNCTION);
            _builder.Append(_showMessage);
            _builder.AppendLine(DataEntryTokens.TO_SHOW_MESSAGE);
            Indent(1);
            _builder.Append(strParam);
            _builder.AppendLine(DataEntryTokens.SHOW_MESSAGE_TEXT);
            Indent(1);
            _builder.Append(strParam);
            _builder.AppendLine(DataEntryTokens.SHOW__CLEAR_END);
            _builder.AppendLine(DataEntryTokens.END);
            _builder.AppendLine();
        }

        /// <summary>
        /// Fixed body with no per-step content: an OPEN_INSERT line and a CALL_CLEAR line.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SetDefaultValues()
        {
            _builder.Append(DataEntryTokens.FUNCTION);
            _builder.Append(_setDefaultValues);
            _builder.AppendLine(DataEntryTokens.FUNCTION_BEGIN);
            Indent(1);
            _builder.AppendLine(DataEntryTokens.OPEN_INSERT);
            Indent(1);
            _builder.AppendLine(DataEntryTokens.CALL_CLEAR);
            _builder.AppendLine(DataEntryTokens.END);
            _builder.AppendLine();
        }

        /// <summary>
        /// IS-style function whose body is INSERT_RESULT, VALIDATE_INSERT and RESULT.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ValidateInsert()
        {
            _builder.Append(DataEntryTokens.IS);
            _builder.Append(_validateInsert);
            _builder.AppendLine(DataEntryTokens.IS_BEGIN);
            Indent(1);
            _builder.AppendLine(DataEntryTokens.INSERT_RESULT);
            Indent(1);
            _builder.AppendLine(DataEntryTokens.VALIDATE_INSERT);
            Indent(1);
            _builder.AppendLine(DataEntryTokens.RESULT);
            _builder.AppendLine(DataEntryTokens.END);
            _builder.AppendLine();
        }

        /// <summary>
        /// Differs from ValidateInsert only in its name and its first body line, RESULT_TRUE in
        /// place of INSERT_RESULT.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ValidateUpdate()
        {
            _builder.Append(DataEntryTokens.IS);
            _builder.Append(_validateUpdate);
            _builder.AppendLine(DataEntryTokens.IS_BEGIN);
            Indent(1);
            _builder.AppendLine(DataEntryTokens.RESULT_TRUE);
            Indent(1);
            _builder.AppendLine(DataEntryTokens.VALIDATE_INSERT);
            Indent(1);
            _builder.AppendLine(DataEntryTokens.RESULT);
            _builder.AppendLine(DataEntryTokens.END);
            _builder.AppendLine();
        }

        /// <summary>
        /// Lines here get no Indent call. The body is UPDATE_CACHE and then a call to _showMessage
        /// with RECORD_SUCCESS.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AfterInsert()
        {
            _builder.AppendLine(DataEntryTokens.FUNCTION + _afterInsert + DataEntryTokens.FUNCTION_BEGIN);
            _builder.AppendLine(DataEntryTokens.UPDATE_CACHE);
            _builder.AppendLine(
                DataEntryTokens.CALL + _showMessage + DataEntryTokens.RECORD_SUCCESS);
            _builder.AppendLine(DataEntryTokens.END);
            _builder.AppendLine();
        }

        /// <summary>
        /// Matches AfterInsert except that UPDATE_BROWSER replaces UPDATE_CACHE.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AfterUpdate()
        {
            _builder.AppendLine(DataEntryTokens.FUNCTION + _afterUpdate + DataEntryTokens.FUNCTION_BEGIN);
            _builder.AppendLine(DataEntryTokens.UPDATE_BROWSER);            
            _builder.AppendLine(
                DataEntryTokens.CALL + _showMessage + DataEntryTokens.RECORD_SUCCESS);
            _builder.AppendLine(DataEntryTokens.END);
            _builder.AppendLine();
        }

        /// <summary>
        /// The pieces share lines: WhereClause does not end its line, so the BEGIN that
        /// LoadForeachBody appends lands on the line after the key conditions. The indented END
        /// closes that BEGIN, and LoadDataEnd's END closes the function.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LoadData()
        {
            LoadForeachBegin();
            Indent(1);
            WhereClause();
            LoadForeachBody();
            LoadDataEnd();
        }

        /// <summary>
        /// Writes the function header, then starts a FOREACH over _cursorName IN TableIdentifier on
        /// the next line.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LoadForeachBegin()
        {
            _builder.AppendLine(DataEntryTokens.FUNCTION + _loadData + DataEntryTokens.FUNCTION_BEGIN);
            _builder.Append(DataEntryTokens.FOREACH);
            _builder.Append(_cursorName);
            _builder.Append(DataEntryTokens.IN);
            _builder.AppendLine(TableIdentifier);
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LoadDataEnd()
        {
            _builder.AppendLine(DataEntryTokens.END);
            _builder.AppendLine();
        }

        /// <summary>
        /// Writes WHERE before the first key field and CSB before each later one. Each condition is
        /// cursor, DOT, field name, EH, variable. With key fields Id and Line this gives WHERE
        /// cursor.Id EH Id-variable CSB cursor.Line EH Line-variable. With no key fields nothing is
        /// written. No line break is added; the caller ends the line.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WhereClause()
        {
            var first = true;
            foreach (var field in PrimaryKeyFields())
            {
                if (first)
                {
                    _builder.Append(DataEntryTokens.WHERE);
                    first = false;
                }
                else
                    _builder.Append(DataEntryTokens.CSB);
                _builder.Append(_cursorName);
                _builder.Append(DataEntryTokens.DOT);
                _builder.Append(field.Name);
                _builder.Append(DataEntryTokens.EH);
                _builder.Append(_context.GetFieldVariableName(field));
            }
        }

        /// <summary>
        /// Each step's Load content goes between the loop's BEGIN and the indented END.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LoadForeachBody()
        {
            _builder.AppendLine(DataEntryTokens.BEGIN);
            foreach (var step in _parameters.Sequence)
                step.GetController(_context).Load();
            Indent(1);
            _builder.AppendLine(DataEntryTokens.END);
        }

        /// <summary>
        /// Order of the insert save function: BeginSave, header with the before-save hooks,
        /// assignments for non-auto-number key fields, key-field registration, step assignments,
        /// and a SAVESEGMENT line. Auto-number variables are assigned from the result only after
        /// that segment, then the error and register tail follows. Key fields are registered before
        /// the steps' Save calls, which receive the same context.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SaveInsert()
        {
            _context.BeginSave();
            SaveInsertBegin();
            SaveInsertPrimaryKey();
            RegisterPrimaryKeyFields();
            SaveAssignments();
            _builder.AppendLine(DataEntryTokens.SAVESEGMENT);
            AssignAutoNumber();
            SaveEnd();
        }

        /// <summary>
        /// Unlike insert, no key values are assigned: key fields are only registered. The where
        /// clause then goes on its own line, indented two levels, after the assignments. No
        /// auto-number step is written.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SaveUpdate()
        {
            _context.BeginSave();
            SaveUpdateBegin();
            RegisterPrimaryKeyFields();
            SaveAssignments();
            _builder.AppendLine();
            Indent(2);
            WhereClause();
            _builder.AppendLine(DataEntryTokens.SAVESEGMENT);
            SaveEnd();
        }

        /// <summary>
        /// Per-step hooks emitted inside the save function after the result variable line and
        /// before the loop opens.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void BeforeSaveInsert()
        {
            foreach (var step in _parameters.Sequence)
                step.GetController(_context).BeforeSaveInsert();
        }
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void BeforeSaveUpdate()
        {
            foreach (var step in _parameters.Sequence)
                step.GetController(_context).BeforeSaveUpdate();
        }

        /// <summary>
        /// Each step's extra content is written just before END_EVENTS, after the save functions,
        /// so it stays inside the events section.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Additions()
        {
            foreach (var step in _context.Parameters.Sequence)
            {
                step.GetController(_context).Additions();
            }
        }

        /// <summary>
        /// Declares the standard result variable, runs the update hooks, then writes DOLOOP_UPDATE
        /// with the result name followed by OPEN_CURSOR over the table. The result name comes from
        /// GetStandardResult.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SaveUpdateBegin()
        {
            var strResult = _namer.GetStandardResult();
            _builder.AppendLine(DataEntryTokens.IS + _saveUpdate + DataEntryTokens.IS_BEGIN);
            _builder.Append(DataEntryTokens.RESULT_VAR);
            _builder.Append(strResult);
            _builder.AppendLine(DataEntryTokens.SAVESEGMENT);
            BeforeSaveUpdate();
            _builder.Append(DataEntryTokens.DOLOOP_UPDATE);
            _builder.Append(strResult);
            _builder.Append(DataEntryTokens.OPEN_CURSOR);
            _builder.Append(_cursorName);
            _builder.Append(DataEntryTokens.IN);
            _builder.AppendLine(TableIdentifier);
        }

        /// <summary>
        /// Matches SaveUpdateBegin except for the function name, the insert hooks and DOLOOP in
        /// place of DOLOOP_UPDATE.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SaveInsertBegin()
        {
            var strResult = _namer.GetStandardResult();
            _builder.AppendLine(DataEntryTokens.IS + _saveInsert + DataEntryTokens.IS_BEGIN);
            _builder.Append(DataEntryTokens.RESULT_VAR);
            _builder.Append(strResult);
            _builder.AppendLine(DataEntryTokens.SAVESEGMENT);
            BeforeSaveInsert();
            _builder.Append(DataEntryTokens.DOLOOP);
            _builder.Append(strResult);
            _builder.Append(DataEntryTokens.OPEN_CURSOR);
            _builder.Append(_cursorName);
            _builder.Append(DataEntryTokens.IN);
            _builder.AppendLine(TableIdentifier);
        }

        /// <summary>
        /// Threads the first flag through every step, so a separator goes only between assignments
        /// that are actually written.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SaveAssignments()
        {
            bool first = true;
            foreach (var step in _parameters.Sequence)
                first = SaveStep(first, step);
        }

        /// <summary>
        /// Steps whose controller reports no NeedSave are skipped and do not use up the first slot.
        /// For steps A saving, B not saving and C saving, the output is A's Save text, a CSL line,
        /// then C's Save text. The updated flag is returned for the next step.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool SaveStep(bool first, IEntryStep step)
        {
            var controller = step.GetController(_context);
            if (controller.NeedSave())
            {
                if (first)
                    first = false;
                else
                    _builder.AppendLine(DataEntryTokens.CSL);
                controller.Save();
            }
            return first;
        }

        /// <summary>
        /// Assigns key columns from their variables before the step assignments; auto-number fields
        /// are left out here and handled by AssignAutoNumber.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SaveInsertPrimaryKey()
        {
            foreach (var field in PrimaryKeyFields())
                AssignPrimaryKeyField(field);
        }

        /// <summary>
        /// Every key field is registered with the context, whether or not it is auto-numbered or
        /// assigned.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RegisterPrimaryKeyFields()
        {
            foreach (var field in PrimaryKeyFields())
                _context.RegisterSavedField(field.FieldNbr);
        }

        /// <summary>
        /// For a non-auto-number field this writes ASSIGN, cursor, DOT, field name, EQ, the field's
        /// variable, then CSL to end the line.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AssignPrimaryKeyField(TableInfo.FieldInfo field)
        {
            if (!field.AutoNumber)
            {
                _builder.Append(DataEntryTokens.ASSIGN);
                _builder.Append(_cursorName);
                _builder.Append(DataEntryTokens.DOT);
                _builder.Append(field.Name);
                _builder.Append(DataEntryTokens.EQ);
                _builder.Append(_context.GetFieldVariableName(field));
                _builder.AppendLine(DataEntryTokens.CSL);
            }
        }

        /// <summary>
        /// Walks PrimaryKeyPositions and uses each position as the key into Table.Fields, unlike
        /// PrimaryKeyFields, which filters Fields.Values.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AssignAutoNumber()
        {
            foreach (var pkIndex in _context.Table.PrimaryKeyPositions)
            {
                var field = _context.Table.Fields[pkIndex];
                if (field.AutoNumber)
                    AssignAutoNumber(field);
            }
        }

        /// <summary>
        /// Writes the field's variable, EQ, the standard result name and AUTO_NUMBER_CLEAR_RESULT,
        /// so the variable takes the result value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AssignAutoNumber(TableInfo.FieldInfo field)
        {
            Indent(1);
            _builder.Append(_context.GetFieldVariableName(field));
            _builder.Append(DataEntryTokens.EQ);
            _builder.Append(_namer.GetStandardResult());
            _builder.AppendLine(DataEntryTokens.AUTO_NUMBER_CLEAR_RESULT);
        }

        /// <summary>
        /// Closing lines shared by both save functions: an ON_ERROR line and a REGISTER_UPD line,
        /// both built around the standard result name, then END.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SaveEnd()
        {
            var strResult = _namer.GetStandardResult();
            _builder.Append(DataEntryTokens.ON_ERROR);
            _builder.Append(strResult);
            _builder.AppendLine(DataEntryTokens.ON_ERROR_RET);
            _builder.Append(DataEntryTokens.REGISTER_UPD);
            _builder.Append(strResult);
            _builder.AppendLine(DataEntryTokens.REGISTER_OUT);
            _builder.AppendLine(DataEntryTokens.END);
            _builder.AppendLine();
        }

        /// <summary>
        /// Appends four spaces per level to the current line, for example eight for Indent(2). It
        /// does not start a new line, so the next Append continues on the same line.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Indent(int count) => _builder.Append(' ', count * 4);

        /// <summary>
        /// Shared with the step controllers; the builder, namer, table and parameters are all taken
        /// from it in the constructor.
        /// </summary>
        private readonly DataEntryContext _context;
        private readonly DataEntryParameters _parameters;
        private readonly IdentifierNamer _namer;
        private readonly TableInfo _table;
        /// <summary>
        /// The context's CodeBuilder itself, not a private buffer; Build clears it before writing.
        /// </summary>
        private readonly StringBuilder _builder;
        private readonly TablePreview _preview;
        /// <summary>
        /// Names resolved once and reused: _cursorName in the load and save loops and in every
        /// cursor.field reference, _isNew in the parameters and in each new-record branch.
        /// </summary>
        private readonly string _cursorName, _isNew;
        private readonly string _btConfirm;
        /// <summary>
        /// Function names used both where each function is defined and where it is called, which
        /// keeps definitions and calls in step.
        /// </summary>
        private readonly string _setDefaultValues, _loadData,
            _confirmInsert, _validateInsert, _saveInsert, _afterInsert,
            _confirmUpdate, _validateUpdate, _saveUpdate, _afterUpdate,
            _clearError, _showError, _showMessage, _disablePKfields;
    }
}
