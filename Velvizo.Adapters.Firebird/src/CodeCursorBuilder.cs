/*
 * Builds the text of a Firebird SELECT statement for a cursor described by a CursorSpecs tree,
 * plus the values bound to its parameters. OpenCursor resets the builder, keeps the specs and
 * connection in fields, and then appends each clause in SQL order: FIRST/SKIP paging, the column
 * list, the base table aliased "BASE" with one LEFT JOIN per foreign-key view, WHERE conditions
 * and ORDER BY. Column, join and condition walks all recurse over the same view tree and look up
 * table metadata through the connection. Condition values become numbered parameters stored in a
 * dictionary that callers read through Parameters after ToString.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Adapters.Firebird
{
    internal sealed class CodeCursorBuilder : ICursorCodeBuilder
    {
        /// <summary>
        /// Accumulates the SQL text; emptied by Clear at the start of each OpenCursor.
        /// </summary>
        private readonly StringBuilder _builder;
        /// <summary>
        /// Parameter values keyed by their 1-based position, which also forms the PARAM_n name
        /// written into the SQL.
        /// </summary>
        private readonly Dictionary<int, Cell> _params;
        /// <summary>
        /// Specs and connection of the current build, set by OpenCursor before any clause method
        /// reads them.
        /// </summary>
        private CursorSpecs _specs;
        private IConnection _db;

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

        /// <summary>
        /// Exposes the live dictionary, so its content reflects the last OpenCursor and is emptied
        /// by the next Clear or OpenCursor.
        /// </summary>
        public IReadOnlyDictionary<int, Cell> Parameters
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _params;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OpenCursor(CursorSpecs specs, IConnection db)
        {
            // Clearing first drops parameters from an earlier build; otherwise the new numbering
            // would continue after them. The fields must be set before the clause calls, because
            // every clause method reads them.
            Clear();
            _specs = specs;
            _db = db;
            SelectClause();
            FirstClause();
            SkipClause();

            ColumnsClause();
            FromClause();
            WhereClause();
            OrderByClause();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SelectClause()
        {
            _builder.Append("SELECT ");
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FirstClause()
        {
            // A limit of zero or less adds no FIRST. With Limit 10 and Offset 20 the text so far
            // is "SELECT  FIRST 10  SKIP 20 ".
            if(_specs.Limit > 0)
            {
                _builder.Append(" FIRST ");
                _builder.Append(_specs.Limit.ToString(CultureInfo.InvariantCulture));
                _builder.Append(' ');
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SkipClause()
        {
            if (_specs.Offset > 0)
            {
                _builder.Append(" SKIP ");
                _builder.Append(_specs.Offset.ToString(CultureInfo.InvariantCulture));
                _builder.Append(' ');
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ColumnsClause()
        {
            bool hasFirst = false;
            // One flag is shared across the whole recursive walk, so commas separate columns even
            // when they come from different views.
            AddColumnsView(ref hasFirst, _specs.TableId, _specs.BaseView);
            _builder.AppendLine();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddColumnsView(ref bool hasFirst, long tableId, CursorView view)
        {
            // Fields of this view come first, then each foreign-key child view in depth-first
            // order, using the FK's TableTo as the child's table.
            ITableSpecs parentSpecs = _db.GetTableSpecs(tableId);
            foreach(int fieldId in view.Fields) 
                hasFirst = AddColumnsViewField(hasFirst, view, parentSpecs, fieldId);
            foreach (var pair in view.ForeignKeys)
            {
                long parentTableId = parentSpecs.ForeignKeys[pair.Key].TableTo;
                AddColumnsView(ref hasFirst, parentTableId, pair.Value);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AddColumnsViewField(bool hasFirst, CursorView view, ITableSpecs tableSpecs, int fieldId)
        {
            // Writes "view"."field" AS "alias", with a leading comma for every column after the
            // first.
            string fieldName = tableSpecs.Fields[fieldId].Name;
            if (hasFirst)
                _builder.Append(", ");
            else
                hasFirst = true;

            _builder.Append('"');
            _builder.Append(view.ViewName);
            _builder.Append('"');
            _builder.Append('.');
            _builder.Append('"');
            _builder.Append(fieldName);
            _builder.Append("\" AS \"");
            _builder.Append(GetColumnName(view.ViewName, fieldId));
            _builder.Append('"');
            return hasFirst;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetColumnName(string viewName, int fieldId)
        {
            // Alias is the view name and the field id joined by an underscore, for example view
            // "BASE" and field 3 give "BASE_3", so equal field names from different views stay
            // distinct.
            return viewName + '_' + fieldId.ToString(CultureInfo.InvariantCulture);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FromClause()
        {
            _builder.Append("FROM ");
            ITableSpecs tableSpecs = _db.GetTableSpecs(_specs.TableId);
            _builder.Append(FireTable.Firename(tableSpecs));
            // The base table is always aliased "BASE"; WHERE and ORDER BY refer to it by that
            // name.
            _builder.AppendLine(" AS \"BASE\" ");
            foreach (var pair in _specs.BaseView.ForeignKeys)
                FromClauseChild(tableSpecs, "BASE", pair.Key, pair.Value);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FromClauseChild(ITableSpecs parentTable,
            string parentViewName, int fkId, CursorView childView)
        {
            // The FK id is looked up in the parent table's specs, and its TableTo gives the table
            // joined under the child view's name.
            IForeignKeySpecs fkSpecs = parentTable.ForeignKeys[fkId];
            long childTableId = fkSpecs.TableTo;
            ITableSpecs tableToSpecs = _db.GetTableSpecs(childTableId);
            _builder.Append("    LEFT JOIN ");
            _builder.Append(FireTable.Firename(tableToSpecs));
            _builder.Append(" AS \"");
            _builder.Append(childView.ViewName);
            _builder.Append("\" ON ");
            FromClauseFields(parentTable, parentViewName, childView, fkSpecs, tableToSpecs);
            _builder.AppendLine();
            // Joins of the child's own foreign keys follow right after its own join, so each
            // parent alias is declared before it is referenced.
            FromClauseForeignKeys(childView, tableToSpecs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool FromClauseFields(ITableSpecs parentTable, string parentViewName,
            CursorView childView, IForeignKeySpecs fkSpecs, ITableSpecs tableToSpecs)
        {
            bool hasFirst = false;
            // Pairs the i-th FK field of the parent with the i-th primary-key position of the
            // target table, joined by AND; the target key needs at least as many positions as the
            // FK has fields or the index lookup fails.
            for (int i = 0; i < fkSpecs.Fields.Count; ++i)
            {
                int fieldId = fkSpecs.Fields[i];
                string parentField = parentTable.Fields[fieldId].Name;
                int tableToFieldId = tableToSpecs.PrimaryKey.Positions[i].FieldId;
                string tableToField = tableToSpecs.Fields[tableToFieldId].Name;
                AppendAndIfNeeded(ref hasFirst);
                _builder.Append("\"");
                _builder.Append(parentViewName);
                _builder.Append("\".\"");
                _builder.Append(parentField);
                _builder.Append("\" = \"");
                _builder.Append(childView.ViewName);
                _builder.Append("\".\"");
                _builder.Append(tableToField);
                _builder.Append('"');
            }
            return hasFirst;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FromClauseForeignKeys(CursorView childView, ITableSpecs tableToSpecs)
        {
            foreach (var childFk in childView.ForeignKeys)
                FromClauseChild(tableToSpecs, childView.ViewName, childFk.Key, childFk.Value);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AppendAndIfNeeded(ref bool hasFirst)
        {
            if (hasFirst)
                _builder.Append(" AND ");
            else
                hasFirst = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WhereClause()
        {
            bool hasFirst = false;
            // Conditions are gathered from the base view and then from child views depth-first,
            // which is also the order in which parameters get numbered.
            AddWhereFields(_specs.BaseView, _specs.TableId, ref hasFirst);
            if (hasFirst)
                _builder.AppendLine();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddWhereFields(CursorView view, long tableId, ref bool hasFirst)
        {
            // Mirrors AddColumnsView: the child table for each FK comes from TableTo in the
            // current table's specs.
            ITableSpecs parentSpecs = _db.GetTableSpecs(tableId);
            foreach (var condition in view.Conditions)
                hasFirst = AddWhereConditionField(view, hasFirst, parentSpecs, condition);
            foreach (var pair in view.ForeignKeys)
            {
                long parentTableId = parentSpecs.ForeignKeys[pair.Key].TableTo;
                AddWhereFields(pair.Value, parentTableId, ref hasFirst);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AddWhereConditionField(CursorView view, bool hasFirst,
            ITableSpecs table, CursorCondition condition)
        {
            // The first condition opens the clause with WHERE and later ones are joined with AND;
            // both forms also write the quote that opens the view name.
            ListAppend(ref hasFirst, "WHERE \"", " AND \"");
            _builder.Append(view.ViewName);
            _builder.Append("\".\"");
            IFieldSpecs fieldSpecs = table.Fields[condition.FieldId];
            string fieldName = fieldSpecs.Name;
            _builder.Append(fieldName);
            _builder.Append("\" ");
            AddCondition(condition, fieldSpecs.DataType);
            return hasFirst;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddCondition(CursorCondition condition, DBDataTypes fieldType)
        {
            // Like converts the value to a string and adds a trailing %, so "ab" is bound as
            // "ab%", a prefix match.
            if (condition.Operator == CursorConditionOperator.Like)
            {
                _builder.Append(OperatorString(CursorConditionOperator.Like));
                AppendParameter((string)condition.Value + "%");
            }
            else if (condition.Value == (Cell)null)
            {
                // A null value becomes IS NULL for Equal and IS NOT NULL for Different, because an
                // = or <> comparison with NULL matches no rows.
                if(condition.Operator == CursorConditionOperator.Equal)
                    _builder.Append(" IS NULL");
                else if (condition.Operator == CursorConditionOperator.Different)
                    _builder.Append(" IS NOT NULL");
                else
                { 
                    // Other operators with a null value compare against the text
                    // CodeBuilder.DataTypeDefault returns for the field type, written directly
                    // into the SQL instead of a parameter.
                    _builder.Append(OperatorString(condition.Operator));
                    _builder.Append(CodeBuilder.DataTypeDefault(fieldType));
                }
            }
            else
            {
                // Non-null values are never written into the SQL text; they go in as parameters.
                _builder.Append(OperatorString(condition.Operator));
                AppendParameter(condition.Value);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ListAppend(ref bool hasFirst, string onFirst, string onAfter)
        {
            // Writes onFirst on the first call for a given flag and onAfter on every later call.
            if (hasFirst)
                _builder.Append(onAfter);
            else
            {
                _builder.Append(onFirst);
                hasFirst = true;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private IReadOnlyList<IIndexPositionSpecs> GetPositionsList()
        {
            ITableSpecs tableSpecs = _db.GetTableSpecs(_specs.TableId);
            // An IndexId of zero means no index is chosen, so ordering falls back to the primary
            // key of the base table.
            if (_specs.IndexId != 0)
            {
                IIndexSpecs indexSpecs = tableSpecs.Indexes[_specs.IndexId];
                return indexSpecs.Positions;
            }
            else
                return tableSpecs.PrimaryKey.Positions;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AppendParameter(Cell value)
        {
            // Positions are Count + 1 and the dictionary only grows between clears, so the first
            // value appended is named PARAM_1, the second PARAM_2, and so on.
            int position = _params.Count + 1;
            _params.Add(position, value);                   // Valida a duplicidade
            string field = " @" + ParameterName(position);
            _builder.Append(field);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ParameterName(int nbr)
        {
            // Public so that code binding the values can rebuild the same names from the keys of
            // Parameters.
            return "PARAM_" + nbr.ToString(CultureInfo.InvariantCulture);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string OperatorString(CursorConditionOperator oper)
        {
            switch (oper)
            {
                case CursorConditionOperator.Equal:
                    return "=";
                case CursorConditionOperator.Lower:
                    return "<";
                case CursorConditionOperator.LowerOrEqual:
                    return "<=";
                case CursorConditionOperator.Higher:
                    return ">";
                case CursorConditionOperator.EqualOrHigher:
                    return ">=";
                case CursorConditionOperator.Different:
                    return "<>";
                case CursorConditionOperator.BeginWith:
                case CursorConditionOperator.EndWith:
                    // BeginWith and EndWith share the LIKE text; the bound value is whatever
                    // AppendParameter receives.
                    return " LIKE ";
                case CursorConditionOperator.Contains:
                    // CONTAINING is Firebird's substring operator.
                    return " CONTAINING ";
                default:
                    // Any other operator goes through Cell.CheckExpectedValue against Like before
                    // LIKE is returned.
                    Cell.CheckExpectedValue(CursorConditionOperator.Like, oper);
                    return " LIKE ";
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OrderByClause()
        {
            bool hasFirst = false;
            // Ordering always uses base-table columns under the "BASE" alias, taken from the
            // chosen index or the primary key.
            IReadOnlyList<IIndexPositionSpecs> poss = GetPositionsList();
            ITableSpecs tableSpecs = _db.GetTableSpecs(_specs.TableId);
            foreach (var position in poss)
                hasFirst = OrderByClauseField(hasFirst, tableSpecs, position);
            _builder.AppendLine();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool OrderByClauseField(bool hasFirst, ITableSpecs table, IIndexPositionSpecs pos)
        {
            // ORDER BY is written before the first position and a comma before each later one; no
            // positions means no ORDER BY text, only the final line break.
            if (!hasFirst)
            {
                _builder.Append("ORDER BY ");
                hasFirst = true;
            }
            else
                _builder.Append(", ");
            int fieldId = pos.FieldId;
            string field = table.Fields[fieldId].Name;
            _builder.Append("\"");
            _builder.Append("BASE");
            _builder.Append("\".\"");
            _builder.Append(field);
            _builder.Append("\"");
            // A descending position appends DESC right after the quoted column name.
            if (pos.Descending)
                _builder.Append("DESC");
            return hasFirst;
        }
    }
}
