/*
 * Runs the query that CodeCursorBuilder builds from CursorSpecs and exposes its rows one at a time
 * through a SqlDataReader. Open or OpenAsync clears the builder and has it write the SQL and
 * parameters. The command then runs on the connection's SqlConnection inside its current
 * SqlTransaction. Next, IsNull, Value and the Read overloads use the reader that Open creates.
 * Read and IsNull take 1-based column numbers, while Value and GetValueOrdinal use the reader's
 * 0-based ordinals.
 */
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Extensibility.Operation;
using System.Runtime.CompilerServices;

namespace Velvizo.Adapters.SqlServer
{
    /// <summary>
    /// A cursor is a linear sequence of rows that can be traversed from the start to the end. 
    /// This cursor does not implement requirements for classes that would support the foreach
    /// loop of .NET.
    /// </summary>
    internal sealed class SQLServerCursor : ICursor
    {

        /// <summary>
        /// Nothing touches the database here, and the same builder is reused by every Open of this
        /// cursor.
        /// </summary>
        internal SQLServerCursor(SQLServerConnection db, CursorSpecs specs)
        {
            _builder = new CodeCursorBuilder();
            _db = db;
            _specs = specs;
        }

        public CursorSpecs Specs { [MethodImpl(MethodImplOptions.NoInlining)] get => _specs; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Open()
        {
            var cmd = PrepareOpen();
            _reader = cmd.ExecuteReader();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task OpenAsync()
        {
            // Building the command is synchronous, as it is for Open. Only the reader creation is
            // awaited.
            _reader = await PrepareOpen().ExecuteReaderAsync();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private SqlCommand PrepareOpen()
        {
            // Clearing first makes each Open start from an empty builder instead of one still
            // holding the previous SQL and parameters.
            Clear();
            _builder.OpenCursor(Specs, _db);
            var cmd = new SqlCommand(_builder.ToString(), _db.GetConnection(), _db.GetSQLTransaction());
            foreach (var param in _builder.Parameters)
            {
                // Parameters whose cell type is DataTypeNone are not added to the command at all.
                if (param.Value.Type != CellDataTypeEnum.DataTypeNone)
                {
                    var parameter = CreateParameter(param.Key, param.Value);
                    cmd.Parameters.Add(parameter);
                }
            }
            return cmd;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Clear() => _builder.Clear();

        [MethodImpl(MethodImplOptions.NoInlining)]
        private SqlParameter CreateParameter(int paramNbr, Cell value)
        {
            // The name comes from the builder's own naming rule, so it matches the placeholder
            // written into the SQL for that number.
            var name = CodeCursorBuilder.ParameterName(paramNbr);
            switch (value.Type)
            {
                case CellDataTypeEnum.DataTypeNone:
                    return new SqlParameter(name, System.DBNull.Value);
                case CellDataTypeEnum.DataTypeBool:
                    // Booleans are sent as the integers 1 and 0.
                    if ((bool)value == true) return new SqlParameter(name, 1);
                    else return new SqlParameter(name, 0);
                default:
                    // Any other type goes through BoxedValue, and SqlParameter infers the SQL type
                    // from the boxed CLR value.
                    return new SqlParameter(name, value.BoxedValue());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Next()
        {
            // HasRows is checked first, so an empty result returns false without calling Read.
            // Otherwise Read returns false once past the last row.
            return _reader.HasRows && _reader.Read();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> NextAsync()
        {
            if(!_reader.HasRows) return false;
            return await _reader.ReadAsync();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            _reader.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsNull(int col)
        {
            // Column numbers are 1-based here, so column 1 maps to reader ordinal 0.
            return _reader.IsDBNull(col - 1);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(int col, out bool value)
        {
            // Convert widens numeric columns, so an int column reads as bool. A NULL column throws
            // InvalidCastException, which is why the nullable overloads test IsNull first.
            value = Convert.ToBoolean(_reader[col - 1]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(int col, out int value)
        {
            value = Convert.ToInt32(_reader[col - 1]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(int col, out long value)
        {
            value = Convert.ToInt64(_reader[col - 1]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(int col, out decimal value)
        {
            value = Convert.ToDecimal(_reader[col - 1]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(int col, out string value)
        {
            // A NULL column comes back as an empty string, because DBNull converts to
            // String.Empty.
            value = Convert.ToString(_reader[col - 1]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(int col, out DateTime value)
        {
            value = Convert.ToDateTime(_reader[col - 1]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(int col, out TimeSpan value)
        {
            // The value is unboxed rather than converted, so the column must already hold a
            // TimeSpan, and NULL throws InvalidCastException.
            var val = _reader[col - 1];
            value = (TimeSpan)val;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(int col, out double value)
        {
            value = Convert.ToDouble(_reader[col - 1]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(int col, out byte[] value)
        {
            // The as-cast turns DBNull or any non-binary value into null instead of throwing.
            var val = _reader[col - 1] as byte[];
            if (val != null) value = val;
            else value = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Only a reader that exists and is still open gets closed, so Dispose before Open or
            // after Close does nothing.
            if (_reader != null && !_reader.IsClosed) _reader.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(int column, out bool? value)
        {
            // IsNull is tested before calling the plain overload, which would throw on NULL. The
            // same pattern repeats for each nullable type below.
            if (IsNull(column)) { value = null; return; }
            Read(column, out bool val);
            value = val;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(int column, out int? value)
        {
            if (IsNull(column)) { value = null; return; }
            Read(column, out int val);
            value = val;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(int column, out long? value)
        {
            if (IsNull(column)) { value = null; return; }
            Read(column, out long val);
            value = val;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(int column, out decimal? value)
        {
            if (IsNull(column)) { value = null; return; }
            Read(column, out decimal val);
            value = val;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(int column, out DateTime? value)
        {
            if (IsNull(column)) { value = null; return; }
            Read(column, out DateTime val);
            value = val;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(int column, out TimeSpan? value)
        {
            if (IsNull(column)) { value = null; return; }
            Read(column, out TimeSpan val);
            value = val;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(int column, out double? value)
        {
            if (IsNull(column)) { value = null; return; }
            Read(column, out double val);
            value = val;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetValueOrdinal(string columnName)
        {
            return _reader.GetOrdinal(columnName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Cell Value(int columnIndex, DBDataTypes dataType)
        {
            // columnIndex is a 0-based ordinal here, unlike Read and IsNull: Value(0, ...) reads
            // the same column as Read(1, ...).
            var val = _reader[columnIndex];
            // Both null and DBNull give a null Cell before the type switch runs.
            if (val == null || val == DBNull.Value) return null;
            switch (dataType)
            {
                case DBDataTypes.DBTypeBool:
                    return (Cell)(bool?)(bool)val;
                case DBDataTypes.DBTypeDate:
                case DBDataTypes.DBTypeInstant:
                    return (Cell)(DateTime?)Convert.ToDateTime(val);
                case DBDataTypes.DBTypeTime:
                    return (Cell)(TimeSpan?)(TimeSpan)val;
                case DBDataTypes.DBTypeNumeric:
                    return (Cell)(decimal?)Convert.ToDecimal(_reader[columnIndex]);
                case DBDataTypes.DBTypeString:
                    return (Cell)(string)val;
                default:
                    // Any type not listed above is checked by Cell.CheckExpectedValue against
                    // DBTypeBinary before the byte[] cast.
                    Cell.CheckExpectedValue(DBDataTypes.DBTypeBinary, dataType);
                    return (Cell)(byte[])val;
            }
        }

        private readonly SQLServerConnection _db;
        private readonly CodeCursorBuilder _builder;
        /// <summary>
        /// Null until Open or OpenAsync runs, and each Open assigns a new reader.
        /// </summary>
        private SqlDataReader _reader;
        private readonly CursorSpecs _specs;
    }
}
