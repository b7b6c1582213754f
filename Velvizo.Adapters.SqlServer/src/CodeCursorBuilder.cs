/*
 * Builds one SQL Server SELECT statement and its parameter values from a CursorSpecs tree and the
 * table metadata that an IConnection supplies. OpenCursor resets the state and then writes the
 * clauses in order: columns, FROM with joins, WHERE, ORDER BY, OFFSET and FETCH. The columns,
 * joins and conditions are each produced by a depth-first walk of the view tree, where each
 * foreign key leads to a child view on the referenced table. Condition values are gathered into a
 * numbered parameter map while the text is written. Callers read the SQL text through ToString and
 * the values through Parameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Extensibility.Operation;
using System.Runtime.CompilerServices;
using Velvizo.Database.Structure;
namespace Velvizo.Adapters.SqlServer
{
    /// <summary>
    /// Holds state between calls, so one instance serves one statement at a time; every OpenCursor
    /// call discards the previous text and parameters.
    /// </summary>
    internal sealed class CodeCursorBuilder
    {
        private readonly StringBuilder _builder;
        /// <summary>
        /// Set by OpenCursor and read by every clause method, so none of the private methods can
        /// run before it.
        /// </summary>
        private CursorSpecs _specs;
        private IConnection _db;
        private readonly Dictionary<int, Cell> _params;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CodeCursorBuilder()
        {
            _builder = new StringBuilder();
            _params = new Dictionary<int, Cell>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            _builder.Clear();
            _params.Clear();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return _builder.ToString();
        }
        public IReadOnlyDictionary<int, Cell> Parameters { [MethodImpl(MethodImplOptions.NoInlining)] get => _params; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OpenCursor(CursorSpecs specs, IConnection db)
        {
            // Clearing first keeps the parameter numbering at 1 for each new statement, because
            // AppendParameter derives each number from the current count.
            Clear();
            _specs = specs;
            _db = db;
            // The call order is the order of the clauses in the final SQL and cannot be changed.
            ColumnsClause();
            FromClause();
            WhereClause();
            OrderByClause();
            OffsetClause();
            LimitClause();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ColumnsClause()
        {
            _builder.Append("SELECT ");
            _builder.AppendLine();
            bool hasFirst = false;
            // hasFirst is passed by reference so the comma logic carries across the whole
            // recursive walk, and no separator comes before the first column of any view.
            AddColumnsView(ref hasFirst, _specs.TableId, _specs.BaseView);
            _builder.AppendLine();
        }
        /// <summary>
        /// Walks depth-first: first this view's own fields, then each foreign-key child on the
        /// table that key points to, so the column order follows the view tree.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddColumnsView(ref bool hasFirst, long tableId, CursorView view)
        {
            ITableSpecs table = _db.GetTableSpecs(tableId);
            foreach (int fieldId in view.Fields)
            {
                hasFirst = AddColumnsViewField(hasFirst, view, table, fieldId);
            }
            foreach (KeyValuePair<int, CursorView> fk in view.ForeignKeys)
            {
                // The foreign key id is looked up on the current table, not the root table,
                // because nested views belong to the referenced tables.
                long tableTo = table.ForeignKeys[fk.Key].TableTo;
                AddColumnsView(ref hasFirst, tableTo, fk.Value);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AddColumnsViewField(bool hasFirst, CursorView view, ITableSpecs tableSpecs, int fieldId)
        {
            string fieldName = ((IDatabaseMember)tableSpecs.Fields[fieldId]).Name;
            if (hasFirst)
            {
                _builder.Append(", ");
            }
            else
            {
                hasFirst = true;
            }
            _builder.Append('[');
            _builder.Append(view.ViewName);
            _builder.Append(']');
            _builder.Append('.');
            _builder.Append('[');
            _builder.Append(fieldName);
            _builder.Append("] AS [");
            // Aliasing each column as view name plus field id keeps the result names unique even
            // when two joined tables share a field name.
            _builder.Append(GetColumnName(view.ViewName, fieldId));
            _builder.Append(']');
            return hasFirst;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetColumnName(string viewName, int fieldId)
        {
            // For view "c" and field 3 this gives "c_3".
            return viewName + "_" + fieldId.ToString(CultureInfo.InvariantCulture);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FromClause()
        {
            _builder.Append("FROM ");
            ITableSpecs specs = _db.GetTableSpecs(_specs.TableId);
            _builder.Append(specs.FullName);
            _builder.Append(" [");
            _builder.Append(_specs.BaseView.ViewName);
            _builder.AppendLine("]");
            foreach (KeyValuePair<int, CursorView> child in _specs.BaseView.ForeignKeys)
            {
                // The base view's name is the alias of the root table. The columns, WHERE and
                // ORDER BY also refer to it, so they must stay the same.
                FromClauseChild(specs, _specs.BaseView.ViewName, child.Key, child.Value);
            }
        }
        /// <summary>
        /// Emits one LEFT OUTER JOIN for a foreign key and then recurses into the child's own keys.
        /// Rows with no match still appear, with NULL in the joined columns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FromClauseChild(ITableSpecs parentTable, string parentViewName, int fkId, CursorView childView)
        {
            IForeignKeySpecs fkSpecs = parentTable.ForeignKeys[fkId];
            long tableToId = fkSpecs.TableTo;
            ITableSpecs tableToSpecs = _db.GetTableSpecs(tableToId);
            _builder.Append("LEFT OUTER JOIN ");
            _builder.Append(tableToSpecs.FullName);
            _builder.Append(" [");
            _builder.Append(childView.ViewName);
            _builder.Append("] ON ");
            // Passing false starts a new AND chain, so the first column pair of this ON clause has
            // no leading AND.
            FromClauseFields(parentTable, parentViewName, childView, fkSpecs, tableToSpecs, false);
            _builder.AppendLine();
            FromClauseForeignKeys(childView, tableToSpecs);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool FromClauseFields(ITableSpecs parentTable, string parentViewName, CursorView childView, IForeignKeySpecs fkSpecs, ITableSpecs tableToSpecs, bool hasFirst)
        {
            // Pairs the i-th foreign-key field with the i-th position of the target table's
            // primary key, so both lists must have the same count and order.
            for (int fkfieldi = 0; fkfieldi < fkSpecs.Fields.Count; fkfieldi++)
            {
                int fkFieldId = fkSpecs.Fields[fkfieldi];
                string fkFldName = ((IDatabaseMember)parentTable.Fields[fkFieldId]).Name;
                int pkfi = tableToSpecs.PrimaryKey.Positions[fkfieldi].FieldId;
                string pkFldName = ((IDatabaseMember)tableToSpecs.Fields[pkfi]).Name;
                AppendAndIfNeeded(ref hasFirst);
                _builder.Append("[");
                _builder.Append(parentViewName);
                _builder.Append("].[");
                _builder.Append(fkFldName);
                _builder.Append("] = [");
                _builder.Append(childView.ViewName);
                _builder.Append("].[");
                _builder.Append(pkFldName);
                _builder.Append(']');
            }
            return hasFirst;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FromClauseForeignKeys(CursorView childView, ITableSpecs tableToSpecs)
        {
            foreach (KeyValuePair<int, CursorView> ch in childView.ForeignKeys)
            {
                FromClauseChild(tableToSpecs, childView.ViewName, ch.Key, ch.Value);
            }
        }        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AppendAndIfNeeded(ref bool hasFirst)
        {
            if (hasFirst)
            {
                _builder.Append(" AND ");
                return;
            }
            hasFirst = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WhereClause()
        {
            bool hasFirst = false;
            AddWhereFields(_specs.BaseView, _specs.TableId, ref hasFirst);
            if (hasFirst)
            {
                _builder.AppendLine();
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddWhereFields(CursorView view, long tableId, ref bool hasFirst)
        {
            ITableSpecs table = _db.GetTableSpecs(tableId);
            foreach (CursorCondition cond in view.Conditions)
            {
                // The view is passed so that each condition is qualified with the alias of its own
                // view.
                hasFirst = AddWhereConditionField(view, hasFirst, table, cond);
            }
            foreach (KeyValuePair<int, CursorView> fk in view.ForeignKeys)
            {
                long tableTo = table.ForeignKeys[fk.Key].TableTo;
                AddWhereFields(fk.Value, tableTo, ref hasFirst);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AddWhereConditionField(CursorView view, bool hasFirst, ITableSpecs table, CursorCondition condition)
        {
            // The first condition opens the clause with WHERE; each later one is joined with AND.
            ListAppend(ref hasFirst, "WHERE [", " AND [");
            _builder.Append(view.ViewName);
            _builder.Append("].[");
            IFieldSpecs field = table.Fields[condition.FieldId];
            string name = ((IDatabaseMember)field).Name;
            _builder.Append(name);
            _builder.Append("] ");
            AddCondition(condition, field.DataType);
            return hasFirst;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddCondition(CursorCondition condition, DBDataTypes fieldType)
        {
            // LIKE is checked first, before the null checks, and appends % to the value, so it
            // matches values that start with the given text; for "ab" the parameter holds "ab%".
            if (condition.Operator == CursorConditionOperator.Like)
            {
                _builder.Append(OperatorString(CursorConditionOperator.Like));
                AppendParameter((Cell)((string)condition.Value + "%"));
                return;
            }
            // A null value is never sent as a parameter. Equal and Different become IS NULL and IS
            // NOT NULL, because comparing with NULL yields no rows.
            if (condition.Value == null)
            {
                if (condition.Operator == CursorConditionOperator.Equal)
                {
                    _builder.Append(" IS NULL");
                    return;
                }
                if (condition.Operator == CursorConditionOperator.Different)
                {
                    _builder.Append(" IS NOT NULL");
                    return;
                }
                // For other operators a null value is compared with whatever
                // CodeBuilder.DataTypeDefault writes for the field type, and no parameter is
                // added.
                _builder.Append(OperatorString(condition.Operator));
                _builder.Append(CodeBuilder.DataTypeDefault(fieldType));
                return;
            }
            _builder.Append(OperatorString(condition.Operator));
            AppendParameter(condition.Value);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ListAppend(ref bool hasFirst, string onFirst, string onAfter)
        {
            if (hasFirst)
            {
                _builder.Append(onAfter);
                return;                
            }
            _builder.Append(onFirst);
            hasFirst = true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private IReadOnlyList<IIndexPositionSpecs> GetPositionsList()
        {
            // An IndexId of 0 selects the primary key order; any other value is looked up among
            // the table's indexes.
            ITableSpecs table = _db.GetTableSpecs(_specs.TableId);
            if (_specs.IndexId != 0)
            {
                return table.Indexes[_specs.IndexId].Positions;
            }
            return table.PrimaryKey.Positions;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AppendParameter(Cell value)
        {
            // The number is derived from the count, so with two parameters already stored the next
            // is 3 and the text gets @_3. This relies on the map being filled only here.
            int nbr = _params.Count + 1;
            _params.Add(nbr, value);
            string item = "@" + ParameterName(nbr);
            _builder.Append(item);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ParameterName(int nbr)
        {
            return "_" + nbr.ToString(CultureInfo.InvariantCulture);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string OperatorString(CursorConditionOperator oper)
        {
            switch (oper)
            {
                case CursorConditionOperator.Lower: return "<";
                case CursorConditionOperator.LowerOrEqual: return "<=";
                case CursorConditionOperator.Equal: return "="; 
                case CursorConditionOperator.EqualOrHigher: return ">=";
                case CursorConditionOperator.Higher: return ">"; 
                case CursorConditionOperator.Different: return "<>";
            }
            // Operators the switch does not handle reach this line and are passed to
            // Cell.CheckExpectedValue with Like before the LIKE text is returned.
            Cell.CheckExpectedValue(CursorConditionOperator.Like, oper);
            // The trailing space separates LIKE from the parameter name that follows it.
            return "LIKE "; 
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OrderByClause()
        {
            bool orderField = false;
            IReadOnlyList<IIndexPositionSpecs> positions = GetPositionsList();
            ITableSpecs tableSpecs = _db.GetTableSpecs(_specs.TableId);
            foreach (IIndexPositionSpecs pos in positions)
            {
                orderField = OrderByClauseField(orderField, tableSpecs, pos);
            }
            // The line break is written even when the list of positions is empty.
            _builder.AppendLine();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool OrderByClauseField(bool hasFirst, ITableSpecs table, IIndexPositionSpecs pos)
        {
            if (!hasFirst)
            {
                _builder.Append("ORDER BY [");
                hasFirst = true;
            }
            else
            {
                _builder.Append(", ");
            }
            int fieldId = pos.FieldId;
            string idx_1 = ((IDatabaseMember)table.Fields[fieldId]).Name;
            // Sort columns always use the base view alias, since the index positions refer to
            // fields of the root table.
            _builder.Append(_specs.BaseView.ViewName);
            _builder.Append("].[");
            _builder.Append(idx_1);
            _builder.Append(']');
            // Ascending is SQL's default, so only descending positions need a keyword.
            if (pos.Descending)
            {
                _builder.Append(" DESC");
            }
            return hasFirst;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OffsetClause()
        {
            // OFFSET is also written when only Limit is set, because SQL Server allows FETCH NEXT
            // only after an OFFSET; with Offset 0 and Limit 10 this gives OFFSET 0 ROWS and then
            // FETCH NEXT 10 ROWS ONLY.
            if (_specs.Offset > 0 || _specs.Limit > 0)
            {
                _builder.AppendLine();
                _builder.Append("OFFSET ");
                _builder.Append(_specs.Offset.ToString(CultureInfo.InvariantCulture));
                _builder.Append(" ROWS");
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LimitClause()
        {
            // A Limit of zero or less writes no FETCH, so every row after the offset is returned.
            if (_specs.Limit > 0)
            {
                _builder.AppendLine();
                _builder.Append("FETCH NEXT ");
                _builder.Append(_specs.Limit.ToString(CultureInfo.InvariantCulture));
                _builder.Append(" ROWS ONLY");
            }
        }

    }
}
