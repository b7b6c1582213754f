/*
 * Carries out row deletes, updates and inserts against one table inside the parent table's current
 * Firebird transaction. Each public operation, sync or async, creates an FbCommand and binds it to
 * the transaction's connection and transaction. It then lets CodeEditBuilder fill in the statement
 * for the table id, runs the command through FireDebug and disposes of it. The dictionary-based
 * overloads first turn field-id/cell pairs into equality conditions. The single-dictionary Update
 * uses the table's primary key to sort fields into key conditions and assignments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FirebirdSql.Data.FirebirdClient;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Adapters.Firebird
{
    /// <summary>
    /// Serves both the blocking and the task-based editor interfaces through the same private
    /// Prepare helpers, so each sync/async pair builds the same command.
    /// </summary>
    internal sealed class FireEditor : IEditorAsync, IEditor
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FireEditor(FireTable parent, long tableId)
        {
            // The parent is kept instead of its transaction, so each operation uses whatever
            // transaction the parent holds at the moment of the call.
            _parent = parent;
            _tableId = tableId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Delete(IReadOnlyList<WhereConditionSpecs> conditions)
        {
            using (var command = new FbCommand())
            {
                // The command is fully bound and filled before it runs, and the using block
                // disposes of it only after execution returns.
                this.PrepareDelete(conditions, command);
                FireDebug.ExecuteNonQuery(command);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task DeleteAsync(IReadOnlyList<WhereConditionSpecs> conditions)
        {
            using (var command = new FbCommand())
            {
                this.PrepareDelete(conditions, command);
                // Awaiting inside the using block keeps the command undisposed until the
                // asynchronous execution has completed.
                await FireDebug.ExecuteNonQueryAsync(command);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PrepareDelete(IReadOnlyList<WhereConditionSpecs> conditions, FbCommand cmd)
        {
            // Connection and transaction come from the same FireTransaction, so the statement runs
            // within that transaction.
            cmd.Connection = Transaction.GetConnection();
            cmd.Transaction = Transaction.GetTransaction();
            var builder = new CodeEditBuilder(_tableId);
            // The builder is given the transaction as well as the command and writes the delete
            // statement for this table id from the conditions into cmd.
            builder.DeleteCommand(Transaction, cmd, conditions);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Delete(IReadOnlyDictionary<int, Cell> primarykeyValues)
        {
            var conditions = PrepareDelete(primarykeyValues);
            this.Delete(conditions);
        }

        /// <summary>
        /// Maps each entry to an Equal condition on that field id. For example, {3: 10, 4: "A"}
        /// yields field 3 Equal 10 and field 4 Equal "A". An empty dictionary yields an empty list,
        /// which is passed on as is.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<WhereConditionSpecs> PrepareDelete(IReadOnlyDictionary<int, Cell> primarykeyValues)
        {
            var conditions = new List<WhereConditionSpecs>();
            foreach (var tv in primarykeyValues)
            {
                var condition = new WhereConditionSpecs()
                {
                    FieldId = tv.Key,
                    Operator = CursorConditionOperator.Equal,
                    Value = tv.Value
                };
                conditions.Add(condition);
            }

            return conditions;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task DeleteAsync(IReadOnlyDictionary<int, Cell> primarykeyValues)
        {
            var conditions = PrepareDelete(primarykeyValues);
            await this.DeleteAsync(conditions);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update(IReadOnlyDictionary<int, Cell> assignValues, List<WhereConditionSpecs> conditions)
        {
            using (var command = new FbCommand())
            {
                this.PrepareUpdate(assignValues, conditions, command);
                FireDebug.ExecuteNonQuery(command);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task UpdateAsync(IReadOnlyDictionary<int, Cell> assignValues, List<WhereConditionSpecs> conditions)
        {
            using (var command = new FbCommand())
            {
                this.PrepareUpdate(assignValues, conditions, command);
                await FireDebug.ExecuteNonQueryAsync(command);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PrepareUpdate(IReadOnlyDictionary<int, Cell> assignValues, List<WhereConditionSpecs> conditions, FbCommand cmd)
        {
            cmd.Connection = Transaction.GetConnection();
            cmd.Transaction = Transaction.GetTransaction();
            var builder = new CodeEditBuilder(_tableId);
            builder.UpdateCommand(Transaction, cmd, conditions, assignValues);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update(IReadOnlyDictionary<int, Cell> values)
        {
            // Splits the row into key conditions and non-key assignments, then reuses the explicit
            // Update overload, so both paths build the command the same way.
            this.PrepareUpdate(values, out var conditions, out var assignments);
            this.Update(assignments, conditions);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task UpdateAsync(IReadOnlyDictionary<int, Cell> values)
        {
            this.PrepareUpdate(values, out var conditions, out var assignments);
            await this.UpdateAsync(assignments, conditions);
        }

        /// <summary>
        /// Worked example: with primary key fields {1} and values {1: 5, 2: "x", 3: 7}, conditions
        /// become [field 1 Equal 5] and assignments become {2: "x", 3: 7}. A key field missing from
        /// values simply adds no condition.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PrepareUpdate(IReadOnlyDictionary<int, Cell> values, out List<WhereConditionSpecs> conditions, out Dictionary<int, Cell> assignments)
        {
            conditions = new List<WhereConditionSpecs>();
            assignments = new Dictionary<int, Cell>();
            var primaryFields = this.GetPrimaryKeyFields();
            foreach (var tv in values)
            {
                // Sorting is by field id alone. A key field in values is only ever used as a
                // condition, so this overload cannot change key values.
                if (primaryFields.Contains(tv.Key))
                {
                    var condition = new WhereConditionSpecs()
                    {
                        FieldId = tv.Key,
                        Operator = CursorConditionOperator.Equal,
                        Value = tv.Value
                    };
                    conditions.Add(condition);
                }
                else
                {
                    // The keys come from a dictionary, so Add never meets a duplicate here.
                    assignments.Add(tv.Key, tv.Value);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private HashSet<int> GetPrimaryKeyFields()
        {
            var hs = new HashSet<int>();
            // Read afresh from the table specs on each call through the current transaction,
            // rather than cached in the editor.
            foreach (var p in Transaction.GetTable(_tableId).TableSpecs.PrimaryKey.Positions)
            {
                hs.Add(p.FieldId);
            }

            return hs;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Insert(IReadOnlyDictionary<int, Cell> values, out long autonumber)
        {
            using (var command = new FbCommand())
            {
                PrepareInsert(values, command);
                // The scalar that the insert command produces is handed back to the caller as
                // autonumber.
                FireDebug.ExecuteScalar(command, out autonumber);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<long> InsertAsync(IReadOnlyDictionary<int, Cell> values)
        {
            using (var command = new FbCommand())
            {
                PrepareInsert(values, command);
                return await FireDebug.ExecuteScalarAsync(command);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PrepareInsert(IReadOnlyDictionary<int, Cell> values, FbCommand cmd)
        {
            cmd.Connection = Transaction.GetConnection();
            cmd.Transaction = Transaction.GetTransaction();
            var builder = new CodeEditBuilder(_tableId);
            builder.InsertCommand(Transaction, cmd, values);
        }

        private readonly FireTable _parent;
        private readonly long _tableId;

        /// <summary>
        /// Resolved on every access instead of stored, so the editor follows the parent if the
        /// parent's transaction changes.
        /// </summary>
        private FireTransaction Transaction
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _parent.Transaction; }
        }
    }
}
