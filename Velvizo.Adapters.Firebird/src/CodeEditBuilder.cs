/*
 * Builds Firebird delete, update and insert command text in one StringBuilder and registers the
 * matching parameters on a supplied FbCommand. Each public command method looks up the table by
 * the id given at construction and appends a header. It then appends the set and where clauses or
 * the column and values lists, and a semicolon, and copies the text into the command. Set and
 * where parameters are named from the command's current parameter count, while insert parameters
 * are named from field ids. The builder is never cleared, so a second command call on one instance
 * appends after the earlier text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using FirebirdSql.Data.FirebirdClient;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Adapters.Firebird
{
	/// <summary>
	/// Builds a parameterised INSERT/DELETE/UPDATE SQL command from schema metadata and an
	/// in-memory set of cell assignments.
	/// </summary>
	sealed class CodeEditBuilder
	{
		/// <summary>
		/// The table id is resolved against the transaction on every command call rather than once
		/// here.
		/// </summary>
		readonly StringBuilder _builder; readonly long _tableId;
		public CodeEditBuilder(long tableId) { _builder = new StringBuilder(); _tableId = tableId; }

		public override string ToString() => _builder.ToString();

		// ---- DELETE ---------------------------------------------------------

		public void DeleteCommand(ITransaction tx, FbCommand cmd, IReadOnlyList<WhereConditionSpecs> conditions)
		{
			var table = tx.GetTable(_tableId);
			AppendDeleteHeader(table);
			AppendWhereClause(cmd, conditions, table);
			_builder.AppendLine(";");
			AssignCommand(cmd);
		}

		/// <summary>
		/// Copies the whole builder, so any text left from an earlier call on this instance is
		/// included.
		/// </summary>
		void AssignCommand(FbCommand cmd) => cmd.CommandText = _builder.ToString();

		void AppendDeleteHeader(ITable table)
		{
			_builder.Append("delete from ");
			_builder.Append(FireTable.Firename(table.TableSpecs));
			_builder.AppendLine();
		}

		// ---- UPDATE ---------------------------------------------------------

		public void UpdateCommand(
			ITransaction tx, FbCommand cmd,
			IReadOnlyList<WhereConditionSpecs> conditions,
			IReadOnlyDictionary<int, Cell> assignments)
		{
			var table = tx.GetTable(_tableId);
			AppendUpdateHeader(table);
			// Set comes before where so parameter numbers run in text order: with an empty
			// command, two assignments get @P0 and @P1 and the first where condition gets @P2.
			AppendSetClause(cmd, assignments, table);
			AppendWhereClause(cmd, conditions, table);
			_builder.AppendLine(";");
			AssignCommand(cmd);
		}

		void AppendUpdateHeader(ITable table)
		{
			_builder.Append("update ");
			_builder.Append(FireTable.Firename(table.TableSpecs));
			_builder.AppendLine();
		}

		void AppendSetClause(FbCommand cmd, IReadOnlyDictionary<int, Cell> assignments, ITable table)
		{
			// The flag starts false, so the first assignment is preceded by "set " and later ones
			// by ", "; an empty dictionary writes no set keyword at all.
			bool first = false;
			foreach (var field in assignments)
			{
				AppendConditional(ref first, "set ", ", ");
				var fieldSpecs = table.TableSpecs.Fields[field.Key];
				// Naming from the running parameter count keeps names unique across the set and
				// where clauses of one command.
				int count = cmd.Parameters.Count;
				string param = GetParameterName(count);
				AppendField(param, fieldSpecs, CursorConditionOperator.Equal);
				object value = GetParameterValue(fieldSpecs, field.Value);
				cmd.Parameters.AddWithValue(param, value);
			}
			_builder.AppendLine();
		}

		void AppendWhereClause(FbCommand cmd, IReadOnlyList<WhereConditionSpecs> conditions, ITable table)
		{
			bool first = false;
			foreach (var where in conditions)
			{
				AppendConditional(ref first, "where ", " and ");
				var field = table.TableSpecs.Fields[where.FieldId];
				// Null conditions write "is null", ignore the operator and value, and add no
				// parameter.
				if (where.IsNullCondition) AppendNullField(field);
				else
				{
					int count = cmd.Parameters.Count;
					string param = GetParameterName(count);
					AppendField(param, field, where.Operator);
					var fdef = table.TableSpecs.Fields[where.FieldId];
					object value = GetParameterValue(fdef, where.Value);
					cmd.Parameters.AddWithValue(param, value);
				}
			}
		}

		// ---- INSERT ---------------------------------------------------------

		public void InsertCommand(ITransaction tx, FbCommand cmd, IReadOnlyDictionary<int, Cell> values)
		{
			var table = tx.GetTable(_tableId);
			// An empty name means the table has no autonumber field and no returning clause is
			// written.
			string autoName = GetAutonumberFieldName(table.TableSpecs);
			AppendInsertHeader(table);
			AppendInsertValues(cmd, values, table);
			AppendInsertReturnClause(autoName);
			_builder.AppendLine(";");
			AssignCommand(cmd);
		}

		void AppendInsertHeader(ITable table)
		{
			_builder.Append("insert into ");
			_builder.Append(FireTable.Firename(table.TableSpecs));
			_builder.Append(" ");
		}

		void AppendInsertValues(FbCommand cmd, IReadOnlyDictionary<int, Cell> values, ITable table)
		{
			// With no values the text becomes, for example, insert into T default values.
			if (values.Count > 0) InsertCommandFields(values, table, cmd);
			else _builder.Append("default values");
		}

		void AppendInsertReturnClause(string autoName)
		{
			if(!string.IsNullOrEmpty(autoName))
			{
				_builder.Append(" returning \"");
				_builder.Append(autoName); _builder.AppendLine("\"");
			}
		}

		void InsertCommandFields(IReadOnlyDictionary<int, Cell> values, ITable table, FbCommand cmd)
		{
			bool first = false;
			// The column list and the values list are produced by two passes over the same
			// dictionary, so they pair up by its enumeration order.
			foreach (int fkey in values.Keys)
			{
				var field = table.TableSpecs.Fields[fkey];
				AppendConditional(ref first, "(", ", ");
				_builder.Append("\""); _builder.Append(field.Name); _builder.Append("\"");
			}
			_builder.AppendLine(")");
			_builder.Append("values (");
			first = false;
			foreach (var pair in values)
			{
				var field = table.TableSpecs.Fields[pair.Key];
				AppendConditional(ref first, "", ", ");
				// Names come from the field id, so field 3 becomes @P3, independent of parameters
				// already on the command.
				string param = GetParameterName(field.Id);
				_builder.Append(param); cmd.Parameters.Add(param, GetParameterValue(field, pair.Value));
			}
			_builder.Append(")");
		}

		// ---- Shared helpers -------------------------------------------------

		string GetAutonumberFieldName(ITableSpecs tableSpecs)
		{
			// Returns the first autonumber field found in enumeration order.
			foreach (var f in tableSpecs.Fields.Values)
				if (((IFieldSpecs)f).AutoNumber) return f.Name;
			return "";
		}

		/// <summary>
		/// Writes onFirst on the first call for a given flag and onOthers afterwards, setting the
		/// flag so callers only need to reset it to start a new list.
		/// </summary>
		void AppendConditional(ref bool hasFirst, string onFirst, string onOthers)
		{
			if (hasFirst) _builder.Append(onOthers);
			else { _builder.Append(onFirst); hasFirst = true; }
		}

		void AppendField(string parameter, IFieldSpecs field, CursorConditionOperator operation)
		{
			string name = field.Name;
			_builder.Append('\"'); _builder.Append(name); _builder.Append('\"');
			_builder.Append(OperatorText(operation));
			_builder.Append(parameter);
		}

		void AppendNullField(IFieldSpecs field)
		{
			string name = field.Name;
			_builder.Append('\"'); _builder.Append(name); _builder.Append("\" is null");
		}

		string OperatorText(CursorConditionOperator operation)
		{
			switch (operation)
			{
				case CursorConditionOperator.Different: return "<>";
				case CursorConditionOperator.Equal: return "=";
				case CursorConditionOperator.Higher: return ">";
				case CursorConditionOperator.Lower: return "<";
				// BeginWith and EndWith both map to like; no wildcard characters are added here.
				case CursorConditionOperator.BeginWith: return " like ";
				case CursorConditionOperator.EndWith: return " like ";
				default:
					// Any operator not listed above falls through to Firebird's containing, after
					// Cell.CheckExpectedValue is given Contains and the actual operator.
					Cell.CheckExpectedValue(CursorConditionOperator.Contains, operation);
					return " containing ";
			}
		}

		public string GetParameterName(int fieldId)
			=> "@P" + fieldId.ToString(CultureInfo.InvariantCulture);

		object GetParameterValue(IFieldSpecs field, Cell value)
		{
			// A missing cell or one of type DataTypeNone is sent as a database null whatever the
			// field's type.
			if (value is null || value.Type == CellDataTypeEnum.DataTypeNone) return Convert.DBNull;
			return ForceDataType(field.DataType, value);
		}

		/// <summary>
		/// Converts the cell by the field's declared type rather than the cell's own type; Instant
		/// and Date both become DateTime, and any type not listed is checked against String and
		/// sent as a string.
		/// </summary>
		object ForceDataType(DBDataTypes type, Cell value)
		{
			switch (type)
			{
				case DBDataTypes.DBTypeBinary: return (byte[])value;
				case DBDataTypes.DBTypeBool: return (bool)value;
				case DBDataTypes.DBTypeInstant:
				case DBDataTypes.DBTypeDate:
					return (DateTime)value;
				case DBDataTypes.DBTypeTime: return (TimeSpan)value;
				case DBDataTypes.DBTypeNumeric: return (decimal)value;
				default:
					Cell.CheckExpectedValue(DBDataTypes.DBTypeString, type);
					return (string)value;
			}
		}
	}
}
