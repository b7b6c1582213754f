using System.Collections.Generic;
using System.Threading.Tasks;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using Velvizo.MemoryDB.Retrieval;
using Velvizo.MemoryDB.Storage;

namespace Velvizo.MemoryDB.Adapter
{
    /// <summary>
    /// Represents a instance that drives all iterations over a single table and view pair.
    /// </summary>
    internal sealed class MemCursor: ICursor
    {
        private readonly MemConnection db;
        private readonly CursorSpecs dc;
        private readonly CursorIteratorBuilder _iteratorBuilder;
        private CursorRowBuilder _cursorBuilder;
        private IEnumerator<DataRecord> _iterator;
        private CursorRow _current;
        private int _returned;
        
        /// <summary>
        /// Returns database parent
        /// </summary>
        public MemConnection Parent
        { get{ return db; } }
        
        /// <summary>
        /// Returns dataset specifications.
        /// </summary>
        public CursorSpecs Specs
        { get{ return dc; } }
        
        /// <summary>
        /// Constructs an instance of the object.
        /// </summary>
        public MemCursor(MemConnection parent, long tableId, int indexId, int maxRows)
        {
            this.db = parent;
            // Offset is not set here, so it stays at its default unless the specs are changed
            // before Open.
            this.dc = new CursorSpecs { TableId = tableId, IndexId = indexId, Limit = maxRows };
            this._iteratorBuilder = new CursorIteratorBuilder(Parent, Specs);
        }

        /// <summary>Opens the cursor to get updates.</summary>
        public void Open()
        {
            // Resetting the counter and rebuilding the iterator on each Open lets a cursor be
            // reopened and read again from the start.
            _returned = 0;
            _iterator = _iteratorBuilder.Build();
            _cursorBuilder = new CursorRowBuilder(Parent.Storage, Specs, Parent.Specs);
            // The offset must be consumed after the builders exist, because skipping calls Next,
            // which needs the iterator.
            AdvanceOffset();
        }

        public Task OpenAsync()
        {
            Open();
            return Task.FromResult(0);
        }

        /// <summary>Consumes as many rows as specified by the offset index.</summary>
        private void AdvanceOffset()
        {
            var i = 0;
            var n = Specs.Offset;
            var more = true;
            // Stops early when the data runs out, so an offset past the end just leaves an
            // exhausted cursor.
            while (more && i < n)
            {
                // Skipped rows are passed with skipping set, so they do not count toward the
                // limit. For example, with Offset 10 and Limit 5, rows 11 to 15 are returned.
                more = Next(true);
                i++;
            }
        }
        
        /// <summary>Gets the next row within the cursor boundries.</summary>
        public bool Next()
        {
            return Next(false);
        }

        public Task<bool> NextAsync()
        {
            var result = Next();
            return Task.FromResult(result);
        }

        /// <summary>Gets the next row within the cursor boundries.</summary>
        private bool Next(bool skipping)
        {
            // The cached row is cleared first, so GetCurrentValue rebuilds it for the new record
            // even when Next returns false.
            _current = null;
            if (_iterator == null)
            {
                throw new MemoryDbException("cursor not open");
            }

            // A limit of zero or less means there is no limit.
            if (Specs.Limit > 0 && !(_returned < Specs.Limit))
                return false; // limit reached
                
            if (_iterator.MoveNext())
            {
                return SkipUntilMatch(skipping);
            }

            return false;
        }

        private bool SkipUntilMatch(bool skipping)
        {
            // The record the iterator already points at is tested first; non-matching records are
            // passed over until one matches or the data ends.
            while (!CurrentRecordMatches())
            {
                if (!_iterator.MoveNext()) return false;
            }

            if (!skipping)
                _returned++;

            return true;
        }

        private bool CurrentRecordMatches()
        {
            // Filtering always starts from the cursor's own table and base view; linked tables are
            // handled recursively.
            var table = Parent.Specs.Tables[Specs.TableId];
            return RecordMatchesView(_iterator.Current, Specs.BaseView, table);
        }

        private bool RecordMatchesView(DataRecord record, CursorView view, ITableSpecs viewTable)
        {
            // check simple conditions
            foreach (var condition in view.Conditions)
            {
                if (!condition.MatchesRecord(record))
                {
                    return false;
                }
            }
            
            // check complex foreign keys
            foreach (var keyView in view.ForeignKeys)
            {
                // Every foreign-key subview must match as well, so the filters combine with AND
                // across linked tables.
                if (!RecordMatchesChildView(record, viewTable, keyView.Key, keyView.Value))
                {
                    return false;
                }
            }
            
            return true;
        }

        private bool RecordMatchesChildView(DataRecord record, ITableSpecs viewTable, int fkId, CursorView childView)
        {
            var fkSpecs = viewTable.ForeignKeys[fkId];
            var refTable = Parent.Specs.Tables[fkSpecs.TableTo];

            var refKeyMatch = record.GetForeignKeyValue(fkSpecs);
            // A subview with no conditions of its own or in nested subviews is accepted without
            // looking up the linked record, even when the key is null.
            if (!HasConditions(childView))
            {
                return true; // docking is not related to child table
            }

            // A null key can never satisfy conditions on the linked table, so the row is rejected.
            if (refKeyMatch.IsNull())
            {
                return false; // docking on null cases on no match
            }

            var refTableData = Parent.Storage.GetTable(fkSpecs.TableTo);
            // A key that points to no existing record also rejects the row.
            if (!refTableData.TryGetRecord(refKeyMatch, out var refRecord))
            {
                return false;
            }

            // The linked record is checked against the child view using its own table specs, so
            // nested foreign keys are followed to any depth.
            return RecordMatchesView(refRecord, childView, refTable);
        }

        private static bool HasConditions(CursorView view)
        {
            if (view.Conditions.Count > 0) return true;
            foreach (var keyView in view.ForeignKeys)
            {
                if (HasConditions(keyView.Value)) return true;
            }
            return false;
        }

        /// <summary>Closes the running process if opened.</summary>
        public void Close()
        {
            // Clearing the iterator makes any later Next throw "cursor not open" until Open is
            // called again.
            _iterator = null;
        }

        /// <summary>Reads the cell value in the table column indicated by th index parameter.</summary>
        public Cell GetCurrentValue(int columnIndex)
        {
            if (_current == null)
            {
                // The row is built lazily, once per position, and reused for every column read
                // until Next moves on.
                _current = _cursorBuilder.BuildRow(_iterator.Current);
            }
            return _current.GetValue(columnIndex);
        }

        /// <summary>Gets the current <see cref="DataRecord"/>.</summary>
        public DataRecord GetCurrentRecord()
        { return _iterator.Current; }

        /// <summary>Reads the value form the cell in the specified column index.</summary>
        public void Read(int column, out bool value)
        {
            // The public Read methods take 1-based column numbers and convert them to the 0-based
            // index used by GetCurrentValue.
            value = (bool)GetCurrentValue(column - 1);
        }
        
        /// <summary>Reads the value form the cell in the specified column index.</summary>
        public void Read(int column, out int value)
        {
            value = (int)GetCurrentValue(column - 1);
        }
        
        /// <summary>Reads the value form the cell in the specified column index.</summary>
        public void Read(int column, out long value)
        {
            value = (long)GetCurrentValue(column - 1);
        }

        /// <summary>Reads the value form the cell in the specified column index.</summary>
        public void Read(int column, out decimal value)
        {
            value = (decimal)GetCurrentValue(column - 1);
        }
        
        /// <summary>Reads the value form the cell in the specified column index.</summary>
        public void Read(int column, out string value)
        {
            value = (string)GetCurrentValue(column - 1);
        }

        /// <summary>Reads the value form the cell in the specified column index.</summary>
        public void Read(int column, out System.DateTime value)
        {
            value = (System.DateTime)GetCurrentValue(column - 1);
        }

        /// <summary>Reads the value form the cell in the specified column index.</summary>
        public void Read(int column, out System.TimeSpan value)
        {
            value = (System.TimeSpan)GetCurrentValue(column - 1);
        }
        
        /// <summary>Reads the value form the cell in the specified column index.</summary>
        public void Read(int column, out double value)
        {
            value = (double)(double)GetCurrentValue(column - 1);
        }
        
        /// <summary>Reads the value form the cell in the specified column index.</summary>
        public void Read(int column, out byte[] value)
        {
            value = (byte[])GetCurrentValue(column - 1);
        }
        
        /// <summary>Reads the value form the cell in the specified column index.</summary>
        public void Read(int column, out bool? value)
        {
            value = (bool?)GetCurrentValue(column - 1);
        }
        
        /// <summary>Reads the value form the cell in the specified column index.</summary>
        public void Read(int column, out int? value)
        {
            value = (int?)GetCurrentValue(column - 1);
        }
        
        /// <summary>Reads the value form the cell in the specified column index.</summary>
        public void Read(int column, out long? value)
        {
            value = (long?)GetCurrentValue(column - 1);
        }

        /// <summary>Reads the value form the cell in the specified column index.</summary>
        public void Read(int column, out decimal? value)
        {
            value = (decimal?)GetCurrentValue(column - 1);
        }
        
        /// <summary>Reads the value form the cell in the specified column index.</summary>
        public void Read(int column, out System.DateTime? value)
        {
            value = (System.DateTime?)GetCurrentValue(column - 1);
        }

        /// <summary>Reads the value form the cell in the specified column index.</summary>
        public void Read(int column, out System.TimeSpan? value)
        {
            value = (System.TimeSpan?)GetCurrentValue(column - 1);
        }
        
        /// <summary>Reads the value form the cell in the specified column index.</summary>
        public void Read(int column, out double? value)
        {
            value = (double?)GetCurrentValue(column - 1);
        }

        /// <summary>Retrieves the relative ordinal position given a column name.</summary>
        public int GetValueOrdinal(string columnName)
        {
            return _cursorBuilder.GetOrdinal(columnName);
        }

        /// <summary>Gets a cell value by applying a dataType conversion.</summary>
        public Cell Value(int columnIndex, DBDataTypes dataType)
        {
            // The dataType argument is ignored and the column index is used as given, without the
            // 1-based shift that Read applies.
            return GetCurrentValue(columnIndex);
        }
        
        /// <summary>Checks whether the cell in the specified column index is null.</summary>
        public bool IsNull(int column)
        {
            // Uses the same 1-based numbering as the Read methods.
            return GetCurrentValue(column - 1) == null;
        }

        /// <summary>Closes the cursor object.</summary>
        public void Dispose()
        {
        }
    }
}
