/*
 * Builds parameterized SQL Server delete, update and insert statements for one table, identified
 * by the id given at construction and resolved through the transaction on each call. Each public
 * command method appends a header, its clauses and a closing semicolon to one shared
 * StringBuilder, then copies the builder's whole text into the SqlCommand and adds the matching
 * parameters to that command. Set and where clauses name parameters from the command's current
 * parameter count, while insert names them by field id. Cell values are converted to CLR types by
 * the field's declared data type, and empty cells are sent as DBNull.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;

namespace Velvizo.Adapters.SqlServer
{
    internal sealed class CodeEditBuilder
    {
        /// <summary>
        /// Holds the statement text; nothing here clears it, so CommandText and ToString both
        /// return everything appended since construction.
        /// </summary>
        private readonly StringBuilder _builder;

        /// <summary>
        /// Resolved through ITransaction.GetTable at the start of each command rather than kept as
        /// an ITable.
        /// </summary>
        private readonly long _tableId;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CodeEditBuilder(long tableId)
        {
            _builder = new StringBuilder();
            _tableId = tableId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString() => _builder.ToString();

        /// <summary>
        /// Produces "delete &lt;table&gt;", a line break, an optional where clause and ";"; with an
        /// empty condition list no where clause is written, so the statement applies to every row
        /// of the table.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteCommand(ITransaction tx, SqlCommand cmd, IReadOnlyList<WhereConditionSpecs> conditions)
        {
            ITable table = tx.GetTable(_tableId);
            AppendDeleteHeader(table);
            AppendWhereClause(cmd, conditions, table);
            _builder.AppendLine(";");
            cmd.CommandText = _builder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AppendDeleteHeader(ITable table)
        {
            _builder.Append("delete ");
            _builder.Append(table.TableSpecs.FullName);
            _builder.AppendLine();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateCommand(ITransaction tx, SqlCommand cmd, IReadOnlyList<WhereConditionSpecs> conditions, IReadOnlyDictionary<int, Cell> assignments)
        {
            ITable table = tx.GetTable(_tableId);
            AppendUpdateHeader(table);
            AppendSetClause(cmd, assignments, table);
            AppendWhereClause(cmd, conditions, table);
            _builder.AppendLine(";");
            cmd.CommandText = _builder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AppendUpdateHeader(ITable table)
        {
            _builder.Append("update ");
            _builder.Append(table.TableSpecs.FullName);
            _builder.AppendLine();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AppendSetClause(SqlCommand cmd, IReadOnlyDictionary<int, Cell> assignments, ITable table)
        {
            // Starting false makes AppendConditional write "  set  " before the first assignment
            // and ", " before each later one; an empty dictionary writes no set keyword at all.
            bool hasFirst = false;
            foreach (KeyValuePair<int, Cell> assignment in assignments)
            {
                AppendConditional(ref hasFirst, "  set  ", ", ");
                IFieldSpecs fieldSpecs = table.TableSpecs.Fields[assignment.Key];
                // The count is read before AddWithValue, so the name matches the parameter about
                // to be added: with three parameters already present the next is @p3.
                int count = cmd.Parameters.Count;
                string parameter = GetParameterName(count);
                AppendField(parameter, fieldSpecs, CursorConditionOperator.Equal);
                object value = GetParameterValue(fieldSpecs, assignment.Value);
                cmd.Parameters.AddWithValue(parameter, value);
            }
            _builder.AppendLine();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AppendWhereClause(SqlCommand cmd, IReadOnlyList<WhereConditionSpecs> conditions, ITable table)
        {
            bool hasFirst = false;
            foreach (WhereConditionSpecs condition in conditions)
            {
                AppendConditional(ref hasFirst, " where ", " and ");
                IFieldSpecs fieldSpecs = table.TableSpecs.Fields[condition.FieldId];
                // Null conditions are written as "is null" because comparing with a NULL parameter
                // through = would not match under SQL null semantics; no parameter is added, so
                // the next parameter takes the number this one would have used.
                if (condition.IsNullCondition)
                {
                    AppendNullField(fieldSpecs);
                    continue;
                }
                int count = cmd.Parameters.Count;
                string parameter = GetParameterName(count);
                AppendField(parameter, fieldSpecs, condition.Operator);
                object value = GetParameterValue(fieldSpecs, condition.Value);
                cmd.Parameters.AddWithValue(parameter, value);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InsertCommand(ITransaction tx, SqlCommand cmd, IReadOnlyDictionary<int, Cell> values)
        {
            ITable table = tx.GetTable(_tableId);
            AppendInsertHeader(table);
            AppendInsertValues(cmd, values, table);
            _builder.AppendLine(";");
            cmd.CommandText = _builder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AppendInsertValues(SqlCommand cmd, IReadOnlyDictionary<int, Cell> values, ITable table)
        {
            // With values the statement gets an explicit column list; with none it becomes "insert
            // into <table>", an optional output clause and " default values", which inserts a row
            // made entirely of column defaults.
            if (values.Count > 0)
            {
                InsertCommandFields(values, table, cmd);
                return;
            }
            AppendInsertReturnClause(table);
            _builder.Append(" default values");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AppendInsertHeader(ITable table)
        {
            _builder.Append("insert into ");
            _builder.Append(table.TableSpecs.FullName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AppendInsertReturnClause(ITable table)
        {
            // An empty name means the table has no autonumber field, and the output clause is left
            // out.
            string text = GetAutonumberFieldName(table.TableSpecs);
            if (!string.IsNullOrEmpty(text))
            {
                // OUTPUT inserted."<name>" makes the statement return the newly generated
                // autonumber value as a result row; it has to come after the column list and
                // before VALUES or DEFAULT VALUES, which is where both callers emit it.
                _builder.Append(" output inserted.\"");
                _builder.Append(text);
                _builder.Append("\"");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InsertCommandFields(IReadOnlyDictionary<int, Cell> values, ITable table, SqlCommand cmd)
        {
            bool hasFirst = false;
            // The column list and the values list are built in two separate passes over the same
            // dictionary, relying on both passes visiting entries in the same order so each
            // parameter lines up with its column.
            foreach (int fieldId in values.Keys)
            {
                IFieldSpecs fieldSpecs = table.TableSpecs.Fields[fieldId];
                // Only the first column opens the parenthesis; the AppendLine(")") after the loop
                // closes it.
                AppendConditional(ref hasFirst, " (", ", ");
                _builder.Append("\"");
                _builder.Append(fieldSpecs.Name);
                _builder.Append("\"");
            }
            _builder.AppendLine(")");
            AppendInsertReturnClause(table);
            _builder.Append(" values (");
            hasFirst = false;
            foreach (KeyValuePair<int, Cell> item in values)
            {
                IFieldSpecs fieldSpecs = table.TableSpecs.Fields[item.Key];
                AppendConditional(ref hasFirst, "", ", ");
                // The name comes from the field id rather than the parameter count, so field 7
                // gets @p7 whatever its position in the list.
                string parameterName = GetParameterName(fieldSpecs.Id);
                _builder.Append(parameterName);
                cmd.Parameters.AddWithValue(parameterName, GetParameterValue(fieldSpecs, item.Value));
            }
            _builder.Append(")");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetAutonumberFieldName(ITableSpecs tableSpecs)
        {
            // Returns the first field flagged AutoNumber in the enumeration order of Fields; any
            // later flagged field is ignored.
            foreach (IFieldSpecs field in tableSpecs.Fields.Values)
            {
                if (field.AutoNumber)
                {
                    return field.Name;
                }
            }
            return "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AppendConditional(ref bool hasFirst, string onFirst, string onOthers)
        {
            if (hasFirst)
            {
                _builder.Append(onOthers);
                return;
            }
            _builder.Append(onFirst);
            hasFirst = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AppendField(string parameter, IFieldSpecs field, CursorConditionOperator operation)
        {
            string name = field.Name;
            // Double quotes make SQL Server read the name as a quoted identifier, giving text such
            // as "Price" >= @p2.
            _builder.Append("\"");
            _builder.Append(name);
            _builder.Append("\"");
            _builder.Append(OperatorText(operation));
            _builder.Append(parameter);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AppendNullField(IFieldSpecs field)
        {
            string name = field.Name;
            _builder.Append("\"");
            _builder.Append(name);
            _builder.Append("\" is null");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string OperatorText(CursorConditionOperator operation)
        {
            // The six comparison operators map to spaced SQL tokens; any other value is passed to
            // Cell.CheckExpectedValue against Like and then rendered as " like ".
            switch (operation)
            {
                case CursorConditionOperator.Different:
                    return " <> ";
                case CursorConditionOperator.Equal:
                    return " = ";
                case CursorConditionOperator.Higher:
                    return " > ";
                case CursorConditionOperator.Lower:
                    return " < ";
                case CursorConditionOperator.EqualOrHigher:
                    return " >= ";
                case CursorConditionOperator.LowerOrEqual:
                    return " <= ";
            }
            Cell.CheckExpectedValue(CursorConditionOperator.Like, operation);
            return " like ";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetParameterName(int fieldId)
        {
            // Invariant culture keeps the number's text independent of the current culture; field
            // 12 gives @p12.
            return "@p" + fieldId.ToString(CultureInfo.InvariantCulture);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private object GetParameterValue(IFieldSpecs field, Cell value)
        {
            // A null cell or one typed DataTypeNone becomes DBNull.Value, which AddWithValue sends
            // as SQL NULL.
            if (value == null || value.Type == CellDataTypeEnum.DataTypeNone)
            {
                return DBNull.Value;
            }
            return ForceDataType(field.DataType, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private object ForceDataType(DBDataTypes type, Cell value)
        {
            // The target CLR type follows the field's declared type, not the cell's own type,
            // through Cell's explicit conversions; Date and Instant both become DateTime, and any
            // type not listed is checked against String and sent as a string.
            switch (type)
            {
                case DBDataTypes.DBTypeBinary:
                    return (byte[])value;
                case DBDataTypes.DBTypeBool:
                    return (bool)value;
                case DBDataTypes.DBTypeDate:
                case DBDataTypes.DBTypeInstant:
                    return (DateTime)value;
                case DBDataTypes.DBTypeTime:
                    return (TimeSpan)value;
                case DBDataTypes.DBTypeNumeric:
                    return (decimal)value;
            }
            Cell.CheckExpectedValue(DBDataTypes.DBTypeString, type);
            return (string)value;
        }
    }
}
