/*
 * Runs delete, update and insert statements against one table inside the parent table's current
 * transaction, each in a synchronous and an asynchronous form. Every public operation creates a
 * SqlCommand and binds it to the transaction's connection and SQL transaction. A CodeEditBuilder
 * for this table id then fills in the statement, and SQLDebug executes it. The key-based overloads
 * first turn a field-to-cell dictionary into equality WHERE conditions. The single-dictionary
 * update first splits its values into primary-key conditions and assignments.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace Velvizo.Adapters.SqlServer
{

    internal sealed class SQLServerEditor : IEditorAsync, IEditor
    {

        private readonly SQLServerTable _parent;

        private readonly Int64 _tableId;

        /// <summary>
        /// Read through the parent on every access rather than stored, so each command uses
        /// whatever transaction the parent holds at that moment.
        /// </summary>
        private SQLServerTransaction Transaction { get { return _parent.Transaction; } }

        public SQLServerEditor(SQLServerTable parent, Int64 tableId)
        {

            _parent = parent;
            _tableId = tableId;

        }

        #region Delete from table

        public void Delete(IReadOnlyList<WhereConditionSpecs> conditions)
        {

            using (var cmd = new SqlCommand())
            {

                PrepareDelete(conditions, cmd);
                SQLDebug.ExecuteNonQuery(cmd);

            }

        }

        public async Task DeleteAsync(IReadOnlyList<WhereConditionSpecs> conditions)
        {

            using (var cmd = new SqlCommand())
            {

                PrepareDelete(conditions, cmd);
                await SQLDebug.ExecuteNonQueryAsync(cmd);

            }

        }

        /// <summary>
        /// Shared by Delete and DeleteAsync. The command is tied to the parent's connection and
        /// transaction before the builder fills it, so the delete runs inside that transaction.
        /// </summary>
        private void PrepareDelete(IReadOnlyList<WhereConditionSpecs> conditions, SqlCommand cmd)
        {

            cmd.Connection = Transaction.GetConnection();
            cmd.Transaction = Transaction.GetTransaction();

            var builder = new CodeEditBuilder(_tableId);

            builder.DeleteCommand(Transaction, cmd, conditions);

        }

        public void Delete(IReadOnlyDictionary<int, Cell> primarykeyValues)
        {

            var conditions = PrepareDelete(primarykeyValues);

            Delete(conditions);

        }

        public async Task DeleteAsync(IReadOnlyDictionary<int, Cell> primarykeyValues)
        {

            var conditions = PrepareDelete(primarykeyValues);

            await DeleteAsync(conditions);

        }

        /// <summary>
        /// Each entry becomes one equality condition on its field. For example, {3: a, 5: b} gives
        /// FieldId 3 = a and FieldId 5 = b. An empty dictionary gives an empty list.
        /// </summary>
        private static List<WhereConditionSpecs> PrepareDelete(IReadOnlyDictionary<int, Cell> primarykeyValues)
        {

            var conditions = new List<WhereConditionSpecs>();

            foreach (var k in primarykeyValues)
            {

                conditions.Add(new WhereConditionSpecs() { FieldId = k.Key, Operator = CursorConditionOperator.Equal, Value = k.Value });

            }

            return conditions;

        }

        #endregion

        #region Update table

        public void Update(IReadOnlyDictionary<int, Cell> assignValues, List<WhereConditionSpecs> conditions)
        {

            using (var cmd = new SqlCommand())
            {

                PrepareUpdate(assignValues, conditions, cmd);
                SQLDebug.ExecuteNonQuery(cmd);

            }

        }

        public async Task UpdateAsync(IReadOnlyDictionary<int, Cell> assignValues, List<WhereConditionSpecs> conditions)
        {

            using (var cmd = new SqlCommand())
            {

                PrepareUpdate(assignValues, conditions, cmd);
                await SQLDebug.ExecuteNonQueryAsync(cmd);

            }

        }

        /// <summary>
        /// Same binding as PrepareDelete. The builder receives both the conditions and the
        /// assignments for the same command.
        /// </summary>
        private void PrepareUpdate(IReadOnlyDictionary<int, Cell> assignValues, List<WhereConditionSpecs> conditions, SqlCommand cmd)
        {

            cmd.Connection = Transaction.GetConnection();
            cmd.Transaction = Transaction.GetTransaction();

            var builder = new CodeEditBuilder(_tableId);

            builder.UpdateCommand(Transaction, cmd, conditions, assignValues);

        }

        /// <summary>
        /// The caller passes a whole row; key fields in it select the row and the remaining fields
        /// are the new values.
        /// </summary>
        public void Update(IReadOnlyDictionary<int, Cell> values)
        {

            PrepareUpdate(values, out var conditions, out var assignments);

            Update(assignments, conditions);

        }

        public async Task UpdateAsync(IReadOnlyDictionary<int, Cell> values)
        {

            PrepareUpdate(values, out var conditions, out var assignments);

            await UpdateAsync(assignments, conditions);

        }

        /// <summary>
        /// Fields that are in the primary key become equality conditions, and all other fields
        /// become assignments. For example, with key fields {1}, values {1: 42, 2: x} give the
        /// condition FieldId 1 = 42 and the assignment 2 → x. Keys cannot repeat because the input
        /// is a dictionary.
        /// </summary>
        private void PrepareUpdate(IReadOnlyDictionary<int, Cell> values, out List<WhereConditionSpecs> conditions, out Dictionary<int, Cell> assignments)
        {

            conditions = new List<WhereConditionSpecs>();
            assignments = new Dictionary<int, Cell>();

            var keyFields = GetPrimaryKeyFields();

            foreach (var k in values)
            {

                if (keyFields.Contains(k.Key))
                {

                    conditions.Add(new WhereConditionSpecs() { FieldId = k.Key, Operator = CursorConditionOperator.Equal, Value = k.Value });

                }
                else
                {

                    assignments.Add(k.Key, k.Value);

                }

            }

        }

        /// <summary>
        /// Rebuilt on each call from the table specs that the transaction returns for this table
        /// id. The set gives PrepareUpdate constant-time membership checks.
        /// </summary>
        private HashSet<int> GetPrimaryKeyFields()
        {

            var fields = new HashSet<int>();

            foreach (var index in Transaction.GetTable(_tableId).TableSpecs.PrimaryKey.Positions)
            {

                fields.Add(index.FieldId);

            }

            return fields;

        }

        #endregion

        #region Insert into table

        /// <summary>
        /// autonumber receives the scalar result of the insert command built for these values.
        /// </summary>
        public void Insert(IReadOnlyDictionary<int, Cell> values, out long autonumber)
        {

            using (var cmd = new SqlCommand())
            {

                PrepareInsert(values, cmd);
                SQLDebug.ExecuteScalar(cmd, out autonumber);

            }

        }

        /// <summary>
        /// Same as Insert, but the scalar result is returned instead of written to an out
        /// parameter.
        /// </summary>
        public async Task<long> InsertAsync(IReadOnlyDictionary<int, Cell> values)
        {

            using (var cmd = new SqlCommand())
            {

                PrepareInsert(values, cmd);
                return await SQLDebug.ExecuteScalarAsync(cmd);

            }

        }

        private void PrepareInsert(IReadOnlyDictionary<int, Cell> values, SqlCommand cmd)
        {

            cmd.Connection = Transaction.GetConnection();
            cmd.Transaction = Transaction.GetTransaction();

            var builder = new CodeEditBuilder(_tableId);

            builder.InsertCommand(Transaction, cmd, values);

        }

        #endregion

    }

}
