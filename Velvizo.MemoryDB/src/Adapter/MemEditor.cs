/*
 * Turns editor calls into command objects that the owning table's transaction executes. The calls
 * are insert, update and delete, either by primary key values or by where conditions. A delete by
 * key values is first rewritten as a list of equality conditions. Any delete or update by
 * conditions runs a MemCursor over the table's primary key fields, collects the matching records
 * into a list, then issues one command per record. An insert builds a record from field-id/cell
 * pairs and, when the primary key is a single autonumber field, takes the next number from the
 * table. Each async method runs its synchronous counterpart and returns an already completed task.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using Velvizo.MemoryDB.Commands;
using Velvizo.MemoryDB.Storage;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velvizo.MemoryDB.Adapter
{
    /// <summary>
    /// Not thread safe (apparently it does not need to be): all the accesses to the table's memory are extremely 
    /// computationally inexpensive operations (memory accesses), so it makes no sense to run them asynchronously. 
    /// </summary>
    internal sealed class MemEditor : 
        IEditorAsync, IEditor
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly MemTable dd;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly MemTransaction de;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DataTable df;

        public MemTable Parent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => dd;
        }

        public MemTransaction Transaction
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => de;
        }

        public DataTable Table
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => df;
        }

        /// <summary>
        /// Caches the parent's transaction and data table once; MemTable must assign both before
        /// constructing its editor, otherwise these reads would capture nulls.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MemEditor(MemTable parent)
        {
            dd = parent;
            de = parent.Transaction;
            df = parent.Table;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Delete(IReadOnlyDictionary<int, Cell> primarykeyValues)
        {
            // Each key entry becomes one Equal condition, so a key of {1: cell A, 2: cell B}
            // deletes the records where field 1 equals A and field 2 equals B.
            var conditions = BuildConditionList(primarykeyValues);
            Delete(conditions);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task DeleteAsync(IReadOnlyDictionary<int, Cell> primarykeyValues)
        {
            // Task.FromResult(0) is already completed, so awaiting it continues at once after the
            // synchronous delete has run.
            Delete(primarykeyValues);
            return Task.FromResult(0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Delete(IReadOnlyList<WhereConditionSpecs> conditions)
        {
            // All matches are read into a list first, so the cursor has finished iterating before
            // the first DeleteCommand executes against the table.
            var records = BuildRecordList(conditions);
            foreach (var record in records)
            {
                Delete(record);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task DeleteAsync(IReadOnlyList<WhereConditionSpecs> conditions)
        {
            Delete(conditions);
            return Task.FromResult(0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Delete(DataRecord record)
        {
            DeleteCommand command = new DeleteCommand(Table.Specs.Id, record);
            Transaction.ExecuteCommand(command);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Insert(IReadOnlyDictionary<int, Cell> allValues, out long autonumber)
        {
            // Only the fields present in allValues are written to the new record.
            DataRecord record = BuildRecord(allValues, Table.Specs);

            // Autonumbering applies only when the primary key has exactly one field and that field
            // is marked AutoNumber; composite keys never get a generated value.
            if (TableHasAutoId(out var autoField))
            {
                // The number comes from Table.Numerate with the field's AutonumberStart and
                // overwrites whatever the caller supplied for that field.
                autonumber = Table.Numerate(autoField.AutonumberStart);
                record.EditField(autoField.Id, autonumber, Table.Specs);
            }
            else
            {
                // Zero reports that no number was generated.
                autonumber = 0;
            }

            Insert(record);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task<long> InsertAsync(IReadOnlyDictionary<int, Cell> allValues)
        {
            Insert(allValues, out long autonumber);
            // The async form returns the autonumber instead of using an out parameter, which async
            // methods cannot have.
            return Task.FromResult(autonumber);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TableHasAutoId(out IFieldSpecs autoField)
        {
            var pkspecs = Table.Specs.PrimaryKey;
            // A primary key with zero or several positions falls through to the false result.
            if (pkspecs.Positions.Count == 1)
            {
                var fieldId = pkspecs.Positions[0].FieldId;
                var field = Table.Specs.Fields[fieldId];
                if (field.AutoNumber)
                {
                    autoField = field;
                    return true;
                }
            }

            autoField = null;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Insert(DataRecord record)
        {
            InsertCommand command = new InsertCommand(Table.Specs.Id, record);
            Transaction.ExecuteCommand(command);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update(IReadOnlyDictionary<int, Cell> allValues)
        {
            // allValues must contain every primary key field, because the key is read from it by
            // field id.
            DataIndexKey key = BuildKey(allValues);
            // When no stored record has this key, nothing happens: no command runs and no error is
            // raised.
            if (Table.TryGetRecord(key, out var oldRecord))
            {
                // The new record holds only the supplied fields and is sent as the partial update
                // next to the stored record.
                DataRecord record = BuildRecord(allValues, Table.Specs);
                Update(oldRecord, record);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task UpdateAsync(IReadOnlyDictionary<int, Cell> allValues)
        {
            Update(allValues);
            return Task.FromResult(0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Update(DataRecord record, DataRecord partialUpdate)
        {
            UpdateCommand command = new UpdateCommand(Table.Specs.Id, record, partialUpdate);
            Transaction.ExecuteCommand(command);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update(IReadOnlyDictionary<int, Cell> assignValues, List<WhereConditionSpecs> conditions)
        {
            // Matches are collected before any update runs, for the same reason as in the
            // conditional delete.
            List<DataRecord> records = BuildRecordList(conditions);
            foreach (var oldRecord in records)
            {
                // A separate record is built for each matched row, each from the same
                // assignValues.
                DataRecord record = BuildRecord(assignValues, Table.Specs);
                Update(oldRecord, record);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task UpdateAsync(IReadOnlyDictionary<int, Cell> assignValues, List<WhereConditionSpecs> conditions)
        {
            Update(assignValues, conditions);
            return Task.FromResult(0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<WhereConditionSpecs> BuildConditionList(IReadOnlyDictionary<int, Cell> primaryKeyValues)
        {
            var conditions = new List<WhereConditionSpecs>();
            // Conditions follow the dictionary's enumeration order, one per entry.
            foreach (var key in primaryKeyValues)
            {
                conditions.Add(new WhereConditionSpecs { FieldId = key.Key, 
                                                         Operator = CursorConditionOperator.Equal, 
                                                         Value = key.Value });
            }

            return conditions;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<DataRecord> BuildRecordList(IReadOnlyList<WhereConditionSpecs> conditions)
        {
            List<DataRecord> records = new List<DataRecord>();
            // Forcing the lazy iterator here is what opens and fully drains the cursor.
            foreach (var record in IterateConditions(conditions))
            {
                records.Add(record);
            }

            return records;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IEnumerable<DataRecord> IterateConditions(IReadOnlyList<WhereConditionSpecs> conditions)
        {
            // Because this is an iterator method, none of this runs until the caller starts
            // enumerating the result.
            var cursor = new MemCursor(Transaction.MemParent, Parent.TableSpecs.Id, 0, 0);
            // Only the primary key fields are added as cursor fields, so each yielded record
            // carries the key columns.
            foreach (var pkField in Parent.TableSpecs.PrimaryKey.Positions)
            {
                cursor.Specs.AddField(pkField.FieldId);
            }

            foreach (var condition in conditions)
            {
                // Conditions are added to the cursor specs in list order.
                cursor.Specs.AddCondition(condition.FieldId, condition.Operator, condition.Value);
            }

            cursor.Open();
            while (cursor.Next())
            {
                yield return cursor.GetCurrentRecord();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private DataIndexKey BuildKey(IReadOnlyDictionary<int, Cell> allValues)
        {
            var specs = Table.Specs;
            // Cells follow primary key position order, not dictionary order: key positions [field
            // 3, field 1] with allValues {1: a, 3: b} give the key [b, a].
            int columns = specs.PrimaryKey.Positions.Count;
            Cell[] keyValues = new Cell[columns];
            for (int i = 0; i < columns; i++)
            {
                int fieldId = specs.PrimaryKey.Positions[i].FieldId;
                keyValues[i] = allValues[fieldId];
            }

            DataIndexKey newKey = new DataIndexKey(keyValues);
            return newKey;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static DataRecord BuildRecord(IReadOnlyDictionary<int, Cell> allValues, ITableSpecs specs)
        {
            // Each entry goes through EditField with the table specs, so the specs are available
            // while every field is set.
            DataRecord r = new DataRecord();
            foreach (var field in allValues)
            {
                r.EditField(field.Key, field.Value, specs);
            }

            return r;
        }
    }
}
