/*
 * Builds PostgreSQL DELETE, UPDATE and INSERT statements for one table into an NpgsqlCommand,
 * adding one parameter for each value instead of putting values into the SQL text. Each public
 * command method looks the table up through the transaction by the id given at construction,
 * appends a header, its clauses and a closing semicolon to a shared StringBuilder, and then sets
 * the command text to everything the builder holds. Because the builder is never cleared, one
 * instance should build one statement: a second call appends its SQL after the first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using Npgsql;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Adapters.PostgreSql
{
    internal sealed class CodeEditBuilder
    {
        private readonly StringBuilder _builder;
        /// <summary>
        /// Id passed to ITransaction.GetTable each time a command is built.
        /// </summary>
        private readonly long _tableId;

        public CodeEditBuilder(long tableId)
        {
            _builder = new StringBuilder();
            _tableId = tableId;
        }

        public override string ToString()
        {
            return _builder.ToString();
        }

        /// <summary>
        /// With an empty condition list no WHERE is written, so the DELETE applies to every row of
        /// the table.
        /// </summary>
        public void DeleteCommand(ITransaction tx, NpgsqlCommand cmd, IReadOnlyList<WhereConditionSpecs> conditions)
        {
            var table = tx.GetTable(_tableId);
            AppendDeleteHeader(table);
            AppendWhereClause(cmd, conditions, table);
            _builder.AppendLine(";");
            cmd.CommandText = _builder.ToString();
        }

        private void AppendDeleteHeader(ITable table)
        {
            _builder.Append("DELETE FROM \"");
            _builder.Append(table.TableSpecs.FullName);
            _builder.AppendLine("\"");
        }

        public void UpdateCommand(ITransaction tx, NpgsqlCommand cmd, IReadOnlyList<WhereConditionSpecs> conditions, IReadOnlyDictionary<int, Cell> assignments)
        {
            var table = tx.GetTable(_tableId);
            AppendUpdateHeader(table);
            AppendSetClause(cmd, assignments, table);
            AppendWhereClause(cmd, conditions, table);
            _builder.AppendLine(";");
            cmd.CommandText = _builder.ToString();
        }

        private void AppendUpdateHeader(ITable table)
        {
            _builder.Append("UPDATE \"");
            _builder.Append(table.TableSpecs.FullName);
            _builder.AppendLine("\"");
        }

        private void AppendSetClause(NpgsqlCommand cmd, IReadOnlyDictionary<int, Cell> assignments, ITable table)
        {
            bool hasFirst = false;
            foreach (var kvp in assignments)
            {
                AppendConditional(ref hasFirst, "   SET ", " ,");
                var field = table.TableSpecs.Fields[kvp.Key];
                int index = cmd.Parameters.Count;
                string paramName = GetParameterName(index);
                AppendField(paramName, field, CursorConditionOperator.Equal);
                object value = GetParameterValue(field, kvp.Value);
                cmd.Parameters.AddWithValue(paramName, value);
            }
            _builder.AppendLine();
        }

        /// <summary>
        /// A null condition is written as IS NULL and adds no parameter, so it uses up no parameter
        /// number. Conditions after the first are joined with a CRLF and AND.
        /// </summary>
        private void AppendWhereClause(NpgsqlCommand cmd, IReadOnlyList<WhereConditionSpecs> conditions, ITable table)
        {
            bool hasFirst = false;
            foreach (var condition in conditions)
            {
                AppendConditional(ref hasFirst, " WHERE ", "\r\n   AND ");
                var field = table.TableSpecs.Fields[condition.FieldId];
                if (condition.IsNullCondition)
                    AppendNullField(field);
                else
                {
                    int index = cmd.Parameters.Count;
                    string paramName = GetParameterName(index);
                    AppendField(paramName, field, condition.Operator);
                    object value = GetParameterValue(field, condition.Value);
                    cmd.Parameters.AddWithValue(paramName, value);
                }
            }
        }

        /// <summary>
        /// The statement ends with a RETURNING clause when the table has an autonumber field, so
        /// the command returns the value it generated.
        /// </summary>
        public void InsertCommand(ITransaction tx, NpgsqlCommand cmd, IReadOnlyDictionary<int, Cell> values)
        {
            var table = tx.GetTable(_tableId);
            AppendInsertHeader(table);
            AppendInsertValues(cmd, values, table);
            AppendInsertReturnClause(table);
            _builder.AppendLine(";");
            cmd.CommandText = _builder.ToString();
        }

        /// <summary>
        /// An empty value set gives INSERT INTO "t" DEFAULT VALUES, which leaves every column to
        /// its default.
        /// </summary>
        private void AppendInsertValues(NpgsqlCommand cmd, IReadOnlyDictionary<int, Cell> values, ITable table)
        {
            if (values.Count > 0)
                InsertCommandFields(values, table, cmd);
            else
                _builder.Append("DEFAULT VALUES");
        }

        private void AppendInsertHeader(ITable table)
        {
            _builder.Append("INSERT INTO \"");
            _builder.Append(table.TableSpecs.FullName);
            _builder.Append("\" ");
        }

        private void AppendInsertReturnClause(ITable table)
        {
            string autonumberFieldName = GetAutonumberFieldName(table.TableSpecs);
            if (!string.IsNullOrEmpty(autonumberFieldName))
            {
                _builder.Append(" RETURNING \"");
                _builder.Append(autonumberFieldName);
                _builder.Append("\"");
            }
        }

        private void InsertCommandFields(IReadOnlyDictionary<int, Cell> values, ITable table, NpgsqlCommand cmd)
        {
            bool hasFirst = false;
            foreach (int fieldId in values.Keys)
            {
                var field = table.TableSpecs.Fields[fieldId];
                AppendConditional(ref hasFirst, "( ", " ,");
                _builder.Append("\"");
                _builder.Append(field.Name);
                _builder.Append("\"");
            }
            _builder.AppendLine(") ");
            _builder.Append("VALUES (");
            hasFirst = false;
            foreach (var kvp in values)
            {
                var field = table.TableSpecs.Fields[kvp.Key];
                AppendConditional(ref hasFirst, "", " ,");
                string paramName = GetParameterName(field.Id);
                _builder.Append(paramName);
                cmd.Parameters.AddWithValue(paramName, GetParameterValue(field, kvp.Value));
            }
            _builder.AppendLine(") ");
        }

        /// <summary>
        /// Returns the first autonumber field met in the Fields enumeration, or an empty string
        /// when there is none, in which case no RETURNING clause is written.
        /// </summary>
        private string GetAutonumberFieldName(ITableSpecs tableSpecs)
        {
            foreach (var field in tableSpecs.Fields.Values)
            {
                if (field.AutoNumber)
                    return field.Name;
            }
            return "";
        }

        /// <summary>
        /// Writes onFirst on the first call for a given flag and onOthers after that; callers reset
        /// the flag to start a new list.
        /// </summary>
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

        private void AppendField(string parameter, IFieldSpecs field, CursorConditionOperator operation)
        {
            string fieldName = field.Name;
            _builder.Append("\"");
            _builder.Append(fieldName);
            _builder.Append("\"");
            _builder.Append(OperatorText(operation));
            _builder.Append(parameter);
        }

        private void AppendNullField(IFieldSpecs field)
        {
            string fieldName = field.Name;
            _builder.Append("\"");
            _builder.Append(fieldName);
            _builder.Append("\" IS NULL");
        }

        /// <summary>
        /// Contains maps to the PostgreSQL text-search match operator @@.
        /// </summary>
        private string OperatorText(CursorConditionOperator operation)
        {
            switch (operation)
            {
                case CursorConditionOperator.Contains:
                    return " @@ ";
                case CursorConditionOperator.Equal:
                    return "=";
                case CursorConditionOperator.Higher:
                    return ">";
                case CursorConditionOperator.Lower:
                    return "<";
                case CursorConditionOperator.EqualOrHigher:
                    return ">=";
                case CursorConditionOperator.LowerOrEqual:
                    return "<=";
                // Any operator not handled above is checked against Like through
                // Cell.CheckExpectedValue and then written as like.
                default:
                    Cell.CheckExpectedValue(CursorConditionOperator.Like, operation);
                    return " like ";
            }
        }

        public string GetParameterName(int fieldId)
        {
            return "@p" + fieldId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A missing cell or one of type DataTypeNone is sent as DBNull.Value, so the column is
        /// written or compared as SQL NULL.
        /// </summary>
        private object GetParameterValue(IFieldSpecs field, Cell value)
        {
            if (value == null || value.Type == CellDataTypeEnum.DataTypeNone)
                return DBNull.Value;
            return ForceDataType(field.DataType, value);
        }

        /// <summary>
        /// Picks the CLR type from the column's declared type, not from the cell's own type, using
        /// Cell's explicit conversions. Date and Instant both become DateTime, and any type not
        /// listed is checked against String and converted to string.
        /// </summary>
        private object ForceDataType(DBDataTypes type, Cell value)
        {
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
                default:
                    Cell.CheckExpectedValue(DBDataTypes.DBTypeString, type);
                    return (string)value;
            }
        }
    }
}
