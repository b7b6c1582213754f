/*
 * Builds the text of one paged PostgreSQL SELECT, and the numbered values for its parameters, from
 * a CursorSpecs and the table metadata that a PostgresConnection supplies. OpenCursor empties the
 * shared StringBuilder and parameter dictionary and stores the specs and connection. It then
 * writes the clauses in SQL order: columns, FROM with joins, WHERE, ORDER BY, LIMIT and OFFSET.
 * The column, join and condition passes each walk the same tree of CursorView objects, going down
 * through ForeignKeys from the base view, so every alias used in a column or condition is declared
 * by a join. Callers read ToString and Parameters after OpenCursor returns.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Velvizo.Database.Operation;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Adapters.PostgreSql
{
    /// <summary>
    /// Builds one paged SELECT for a CursorSpecs; each OpenCursor call refills the text and the
    /// parameters.
    /// </summary>
    internal sealed class CodeCursorBuilder
    {
        private readonly StringBuilder _builder;
        /// <summary>
        /// Holds condition values keyed from 1 upward. It is shared by the whole WHERE recursion,
        /// so numbers never repeat within one statement.
        /// </summary>
        private readonly Dictionary<int, Cell> _params;
        /// <summary>
        /// Only OpenCursor sets this field and _db. Every clause method reads both, so none of them
        /// can run before the first OpenCursor.
        /// </summary>
        private CursorSpecs _specs;
        private PostgresConnection _db;

        public CodeCursorBuilder()
        {
            _builder = new StringBuilder();
            _params = new Dictionary<int, Cell>();
        }

        public void Clear()
        {
            _builder.Clear();
            _params.Clear();
        }

        public override string ToString()
        {
            return _builder.ToString();
        }

        /// <summary>
        /// Key n matches the placeholder "@" + ParameterName(n) in the SQL text.
        /// </summary>
        public IReadOnlyDictionary<int, Cell> Parameters { get { return _params; } }

        public void OpenCursor(CursorSpecs specs, PostgresConnection db)
        {
            // Clearing first stops a second call from appending to the old SQL or carrying on the
            // old parameter numbering, which would make the new first value p3 after a two-value
            // statement.
            Clear();
            _specs = specs;
            _db = db;
            ColumnsClause();
            FromClause();
            WhereClause();
            OrderByClause();
            LimitClause();
            OffsetClause();
        }

        private void ColumnsClause()
        {
            _builder.AppendLine("SELECT ");
            bool hasFirst = false;
            // The flag is passed by reference through the recursion, so only the very first column
            // of the whole tree goes without a leading comma.
            AddColumnsView(ref hasFirst, _specs.TableId, _specs.BaseView);
            _builder.AppendLine();
        }

        private void AddColumnsView(ref bool hasFirst, long tableId, CursorView view)
        {
            ITableSpecs table = _db.GetTableSpecs(tableId);
            foreach (int fieldId in view.Fields)
            {
                ListAppend(ref hasFirst, "", ", ");
                AppendColumn(view.ViewName, table.Fields[fieldId].Name);
                _builder.Append(" AS \"");
                // For view "t" and field id 5 this writes "t"."Name" AS "t_5". The alias depends
                // only on the view name and the field id, not on the column name.
                _builder.Append(view.ViewName + "_" + fieldId.ToString(CultureInfo.InvariantCulture));
                _builder.Append('"');
            }
            foreach (KeyValuePair<int, CursorView> fk in view.ForeignKeys)
            {
                // The key indexes the foreign keys of the current table, and its target table
                // supplies the field names for the nested view.
                AddColumnsView(ref hasFirst, table.ForeignKeys[fk.Key].TableTo, fk.Value);
            }
        }

        private void AppendColumn(string viewName, string fieldName)
        {
            _builder.Append('"');
            _builder.Append(viewName);
            _builder.Append("\".\"");
            _builder.Append(fieldName);
            _builder.Append('"');
        }

        /// <summary>
        /// The table is named as the edit builder names it, its full name in double quotes.
        /// </summary>
        private void AppendTable(ITableSpecs table, string viewName)
        {
            _builder.Append('"');
            _builder.Append(table.FullName);
            _builder.Append("\" \"");
            _builder.Append(viewName);
            _builder.Append('"');
        }

        private void FromClause()
        {
            ITableSpecs specs = _db.GetTableSpecs(_specs.TableId);
            _builder.Append("FROM ");
            AppendTable(specs, _specs.BaseView.ViewName);
            _builder.AppendLine();
            // Only the base view's direct foreign keys are handled here. FromClauseChild recurses
            // for deeper ones, so each join follows the join that declares its parent alias.
            foreach (KeyValuePair<int, CursorView> child in _specs.BaseView.ForeignKeys)
            {
                FromClauseChild(specs, _specs.BaseView.ViewName, child.Key, child.Value);
            }
        }

        /// <summary>
        /// The i-th foreign key field joins the i-th position of the target's primary key.
        /// </summary>
        private void FromClauseChild(ITableSpecs parentTable, string parentViewName, int fkId, CursorView childView)
        {
            IForeignKeySpecs fkSpecs = parentTable.ForeignKeys[fkId];
            ITableSpecs tableToSpecs = _db.GetTableSpecs(fkSpecs.TableTo);
            // With an outer join, a base row whose key has no match is kept, and the joined view's
            // columns come back null.
            _builder.Append("LEFT OUTER JOIN ");
            AppendTable(tableToSpecs, childView.ViewName);
            _builder.Append(" ON ");
            bool hasFirst = false;
            // Foreign key fields (a, b) to a primary key (x, y) give "p"."a" = "c"."x" AND "p"."b"
            // = "c"."y", pairing the fields by position.
            for (int i = 0; i < fkSpecs.Fields.Count; i++)
            {
                ListAppend(ref hasFirst, "", " AND ");
                AppendColumn(parentViewName, parentTable.Fields[fkSpecs.Fields[i]].Name);
                _builder.Append(" = ");
                AppendColumn(childView.ViewName, tableToSpecs.Fields[tableToSpecs.PrimaryKey.Positions[i].FieldId].Name);
            }
            _builder.AppendLine();
            foreach (KeyValuePair<int, CursorView> ch in childView.ForeignKeys)
            {
                FromClauseChild(tableToSpecs, childView.ViewName, ch.Key, ch.Value);
            }
        }

        private void WhereClause()
        {
            bool hasFirst = false;
            AddWhereFields(_specs.BaseView, _specs.TableId, ref hasFirst);
            // Only the first condition, wherever it sits in the tree, writes WHERE. With no
            // conditions at all, nothing is written, not even a line break.
            if (hasFirst)
            {
                _builder.AppendLine();
            }
        }

        private void AddWhereFields(CursorView view, long tableId, ref bool hasFirst)
        {
            ITableSpecs table = _db.GetTableSpecs(tableId);
            foreach (CursorCondition condition in view.Conditions)
            {
                ListAppend(ref hasFirst, "WHERE ", " AND ");
                IFieldSpecs field = table.Fields[condition.FieldId];
                AppendColumn(view.ViewName, field.Name);
                AddCondition(condition, field.DataType);
            }
            foreach (KeyValuePair<int, CursorView> fk in view.ForeignKeys)
            {
                // Conditions on joined views are ANDed into the same WHERE as those on the base
                // view.
                AddWhereFields(fk.Value, table.ForeignKeys[fk.Key].TableTo, ref hasFirst);
            }
        }

        /// <summary>
        /// LIKE is a prefix match. A null value gives IS NULL / IS NOT NULL for Equal / Different,
        /// and the type's default literal for the other operators.
        /// </summary>
        private void AddCondition(CursorCondition condition, DBDataTypes fieldType)
        {
            if (condition.Operator == CursorConditionOperator.Like)
            {
                _builder.Append(OperatorString(CursorConditionOperator.Like));
                // The value always becomes a parameter with "%" appended, so "ab" is sent as
                // "ab%", even when the value is null.
                AppendParameter((string)condition.Value + "%");
                return;
            }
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
                _builder.Append(OperatorString(condition.Operator));
                // The default literal is written inline, so this branch takes no parameter number.
                _builder.Append(CodeBuilder.DataTypeDefault(fieldType));
                return;
            }
            _builder.Append(OperatorString(condition.Operator));
            AppendParameter(condition.Value);
        }

        /// <summary>
        /// Writes onFirst while the flag is false and onAfter once it is true, then sets the flag.
        /// One flag per list gives the keyword or separator placement.
        /// </summary>
        private void ListAppend(ref bool hasFirst, string onFirst, string onAfter)
        {
            _builder.Append(hasFirst ? onAfter : onFirst);
            hasFirst = true;
        }

        private void AppendParameter(Cell value)
        {
            // Numbers follow the dictionary's size: the first value is @p1, the next @p2. This
            // holds because nothing is ever removed except by Clear.
            int nbr = _params.Count + 1;
            _params.Add(nbr, value);
            _builder.Append("@" + ParameterName(nbr));
        }

        public static string ParameterName(int nbr)
        {
            return "p" + nbr.ToString(CultureInfo.InvariantCulture);
        }

        private string OperatorString(CursorConditionOperator oper)
        {
            switch (oper)
            {
                case CursorConditionOperator.Lower: return " < ";
                case CursorConditionOperator.LowerOrEqual: return " <= ";
                case CursorConditionOperator.Equal: return " = ";
                case CursorConditionOperator.EqualOrHigher: return " >= ";
                case CursorConditionOperator.Higher: return " > ";
                case CursorConditionOperator.Different: return " <> ";
            }
            // Only Like should reach this point, since every other operator returns from the
            // switch. The call checks the operator against Like before LIKE is returned.
            Cell.CheckExpectedValue(CursorConditionOperator.Like, oper);
            return " LIKE ";
        }

        /// <summary>
        /// Rows come in the order of the chosen index, or of the primary key when IndexId is 0.
        /// </summary>
        private void OrderByClause()
        {
            ITableSpecs table = _db.GetTableSpecs(_specs.TableId);
            // A non-zero IndexId is looked up in the table's Indexes, and 0 falls back to the
            // primary key positions.
            IReadOnlyList<IIndexPositionSpecs> positions = _specs.IndexId != 0
                ? table.Indexes[_specs.IndexId].Positions
                : table.PrimaryKey.Positions;
            bool hasFirst = false;
            foreach (IIndexPositionSpecs pos in positions)
            {
                ListAppend(ref hasFirst, "ORDER BY ", ", ");
                // Order columns always come from the base view's alias, never from joined views.
                AppendColumn(_specs.BaseView.ViewName, table.Fields[pos.FieldId].Name);
                if (pos.Descending)
                {
                    _builder.Append(" DESC");
                }
            }
            // The line is ended even when there are no positions and so no ORDER BY was written.
            _builder.AppendLine();
        }

        /// <summary>
        /// A limit or offset of 0 or less writes no clause.
        /// </summary>
        private void LimitClause()
        {
            // Limit is written as an invariant-culture literal rather than a parameter, so a value
            // such as 1000 has no group separator.
            if (_specs.Limit > 0)
            {
                _builder.Append("LIMIT ");
                _builder.AppendLine(_specs.Limit.ToString(CultureInfo.InvariantCulture));
            }
        }

        private void OffsetClause()
        {
            // OFFSET follows LIMIT, and either one can appear without the other.
            if (_specs.Offset > 0)
            {
                _builder.Append("OFFSET ");
                _builder.AppendLine(_specs.Offset.ToString(CultureInfo.InvariantCulture));
            }
        }
    }
}
