/*
 * Runs delete, update and insert statements against one table, identified by _tableId, inside the
 * parent table's current transaction. Each public operation has a synchronous and an asynchronous
 * form that share a Prepare helper: it binds a new command to the transaction's connection and
 * transaction and lets CodeEditBuilder write the statement, so the two forms differ only in which
 * PostgresDebug execute call they make. The key-based Delete overloads first turn a
 * field-id-to-cell map into equality conditions. Update(values) splits the map into primary-key
 * conditions and non-key assignments using the table's primary key positions. Insert hands back
 * the scalar produced by the insert command as the autonumber.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using Velvizo.Database.Operation;
using Velvizo.Extensibility.Operation;
using System.Runtime.CompilerServices;

namespace Velvizo.Adapters.PostgreSql
{
    internal sealed class PostgresEditor : IEditor, IEditorAsync
    {
        public PostgresEditor(PostgresTable parent, long tableId) : base()
        {
            _parent = parent;
            _tableId = tableId;
        }
        readonly PostgresTable _parent;
        readonly long _tableId;

        /// <summary>
        /// Read from the parent on every access rather than cached, so each command uses whatever
        /// transaction the parent table holds at that moment.
        /// </summary>
        PostgresTransaction Transaction
        {
            
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return _parent.Transaction;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Delete(IReadOnlyList<WhereConditionSpecs> conditions)
        {
            // Disposing the command at the end of the block does not close the connection it
            // borrowed from the transaction.
            using (var cmd = new NpgsqlCommand())
            {
                PrepareDelete(conditions, cmd);
                PostgresDebug.ExecuteNonQuery(cmd);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        async public Task DeleteAsync(IReadOnlyList<WhereConditionSpecs> conditions)
        {
            using (var cmd = new NpgsqlCommand())
            {
                PrepareDelete(conditions, cmd);
                // The await sits inside the using block so the command is not disposed until the
                // asynchronous execution has finished.
                await PostgresDebug.ExecuteNonQueryAsync(cmd);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void PrepareDelete(IReadOnlyList<WhereConditionSpecs> conditions, NpgsqlCommand cmd)
        {
            // Setting both the connection and the transaction makes the statement run inside the
            // caller's open transaction instead of committing on its own.
            cmd.Connection = Transaction.GetConnection();
            cmd.Transaction = Transaction.GetTransaction();
            var cb = new CodeEditBuilder(_tableId);
            cb.DeleteCommand(Transaction, cmd, conditions);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Delete(IReadOnlyDictionary<int, Cell> primarykeyValues)
        {
            var conds = PrepareDelete(primarykeyValues);
            Delete(conds);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        async public Task DeleteAsync(IReadOnlyDictionary<int, Cell> primarykeyValues)
        {
            var conds = PrepareDelete(primarykeyValues);
            await DeleteAsync(conds);
        }

        /// <summary>
        /// Each pair becomes one Equal condition in dictionary enumeration order. For example, {1:
        /// a, 2: b} gives the conditions field 1 = a and field 2 = b. An empty map gives an empty
        /// list.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static List<WhereConditionSpecs> PrepareDelete(IReadOnlyDictionary<int, Cell> primarykeyValues)
        {
            var conds = new List<WhereConditionSpecs>();
            foreach (var idxContent in primarykeyValues)
            {
                conds.Add(new WhereConditionSpecs()
                {
                    FieldId = idxContent.Key,
                    Operator = CursorConditionOperator.Equal,
                    Value = idxContent.Value
                });
            }

            return conds;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Update(IReadOnlyDictionary<int, Cell> assignValues, List<WhereConditionSpecs> conditions)
        {
            using (var cmd = new NpgsqlCommand())
            {
                PrepareUpdate(assignValues, conditions, cmd);
                PostgresDebug.ExecuteNonQuery(cmd);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        async public Task UpdateAsync(IReadOnlyDictionary<int, Cell> assignValues, List<WhereConditionSpecs> conditions)
        {
            using (var cmd = new NpgsqlCommand())
            {
                PrepareUpdate(assignValues, conditions, cmd);
                await PostgresDebug.ExecuteNonQueryAsync(cmd);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void PrepareUpdate(IReadOnlyDictionary<int, Cell> assignValues, List<WhereConditionSpecs> conditions, NpgsqlCommand cmd)
        {

            cmd.Connection = Transaction.GetConnection();
            cmd.Transaction = Transaction.GetTransaction();
            var cb = new CodeEditBuilder(_tableId);
            cb.UpdateCommand(Transaction, cmd, conditions, assignValues);
        }


        /// <summary>
        /// Callers pass every value for the row in one map; the key fields pick the row and the
        /// remaining fields are written.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Update(IReadOnlyDictionary<int, Cell> values)
        {
            PrepareUpdate(values, out List<WhereConditionSpecs> conds, out Dictionary<int, Cell> assignments);
            Update(assignments, conds);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        async public Task UpdateAsync(IReadOnlyDictionary<int, Cell> values)
        {
            PrepareUpdate(values, out List<WhereConditionSpecs> conds, out Dictionary<int, Cell> assignments);
            await UpdateAsync(assignments, conds);
        }

        /// <summary>
        /// Key fields become Equal conditions and all other fields become assignments. For example,
        /// with primary key {1} and values {1: 7, 3: "x"}, this gives the condition field 1 = 7 and
        /// the assignment field 3 = "x". If no key field is present, conditions stays empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void PrepareUpdate(IReadOnlyDictionary<int, Cell> values, out List<WhereConditionSpecs> conditions, out Dictionary<int, Cell> assignments)
        {
            conditions = new List<WhereConditionSpecs>();
            assignments = new Dictionary<int, Cell>();

            var pk = GetPrimaryKeyFields();

            foreach (var content in values)
            { 
                if (pk.Contains(content.Key))
                {
                    conditions.Add(new WhereConditionSpecs()
                    {
                        FieldId = content.Key,
                        Operator = CursorConditionOperator.Equal,
                        Value = content.Value
                    });
                }
                else
                {
                    // The source map already has unique keys, so Add cannot hit a duplicate here.
                    assignments.Add(content.Key, content.Value);
                }
            }
        }

        /// <summary>
        /// Rebuilt from the table spec on every call, looked up through the transaction by
        /// _tableId, so no key information is kept on the editor.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        HashSet<int> GetPrimaryKeyFields()
        {
            var pk = new HashSet<int>();
            foreach (var field in Transaction.GetTable(_tableId).TableSpecs.PrimaryKey.Positions)
            {
                pk.Add(field.FieldId);
            }

            return pk;
        }


        /// <summary>
        /// The scalar returned by the insert command is written to autonumber by
        /// PostgresDebug.ExecuteScalar.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Insert(IReadOnlyDictionary<int, Cell> values, out long autonumber)
        {
            using(var cmd = new NpgsqlCommand())
            {
                PrepareInsert(values, cmd);
                PostgresDebug.ExecuteScalar(cmd, out autonumber);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        async public Task<long> InsertAsync(IReadOnlyDictionary<int, Cell> values)
        {
            using(var cmd = new NpgsqlCommand())
            {
                PrepareInsert(values, cmd);
                // Awaiting inside the using block keeps the command alive until the scalar is
                // read; returning the task without awaiting would dispose the command too early.
                return await PostgresDebug.ExecuteScalarAsync(cmd);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void PrepareInsert(IReadOnlyDictionary<int, Cell> values, NpgsqlCommand cmd)
        {
            cmd.Connection = Transaction.GetConnection();
            cmd.Transaction = Transaction.GetTransaction();
            var cb = new CodeEditBuilder(_tableId);
            cb.InsertCommand(Transaction, cmd, values);
        }
    }
}
