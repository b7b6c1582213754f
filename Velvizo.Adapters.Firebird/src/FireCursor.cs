/*
 * Runs a query described by CursorSpecs against a Firebird connection and exposes the result as a
 * forward-only row cursor. Open has the CodeCursorBuilder produce SQL text and numbered
 * parameters, executes them on the connection's current transaction, and buffers the whole result
 * in a DataTable. Next then moves a row index through that table, and the Read, IsNull and Value
 * methods read from the current row. Open must come before any read, and Close or Dispose drops
 * the buffered table.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using FirebirdSql.Data.FirebirdClient;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Adapters.Firebird
{
   sealed class FireCursor : ICursor
   {
      private readonly FireConnection _db;
      /// <summary>
      /// One builder is reused for every Open, so it is cleared before each build.
      /// </summary>
      private readonly CodeCursorBuilder _builder;
      /// <summary>
      /// Holds the full result of the last Open; it is null before Open and after Close, when row
      /// access cannot work.
      /// </summary>
      private DataTable _data;
      /// <summary>
      /// -1 means before the first row, so the first Next moves to row 0.
      /// </summary>
      private int _currentRow;
      private readonly CursorSpecs _specs;

      internal FireCursor(FireConnection db, CursorSpecs specs)
      {
         _builder = new CodeCursorBuilder();
         _currentRow = -1;
         _db      = db; 
         _specs     = specs;
      }

      public CursorSpecs Specs => _specs;

      public void Open()
      {
         // Clears any SQL and parameters left from an earlier Open before the builder builds
         // again.
         Clear();
         _currentRow = -1;
         _builder.OpenCursor(this.Specs, _db);
         using (var cmd = new FbCommand(_builder.ToString(), _db.GetConnection(), _db.GetFbTransaction()))
         {
            using (var adapter = new FbDataAdapter(cmd))
            {
               // Parameters are keyed by number, and CodeCursorBuilder.ParameterName turns each
               // number into the name bound on the command.
               foreach (var parameter in _builder.Parameters)
               {
                  AddParameterIfNonNull(cmd, parameter.Key, parameter.Value);
               }
               var data = new DataSet();
               // The table name only serves as the key used to fetch the filled table back on the
               // next line.
               adapter.Fill(data, "QueryData");
               _data = data.Tables["QueryData"];
            }
         }
      }

      /// <summary>
      /// Calls the synchronous Open and returns an already completed task, so no work happens
      /// asynchronously.
      /// </summary>
      public Task OpenAsync()
      {
         Open();
         return Task.FromResult(0);
      }

      private void Clear() => _builder.Clear();

      private void AddParameterIfNonNull(FbCommand cmd, int paramNbr, Cell value)
      {
         if (value != null)
         {
            var parm = new FbParameter(CodeCursorBuilder.ParameterName(paramNbr), value.BoxedValue());
            cmd.Parameters.Add(parm);
         }
      }

      /// <summary>
      /// The index grows even past the end: with 3 rows, calls return true for rows 0, 1 and 2, and
      /// the fourth call, at index 3, returns false.
      /// </summary>
      public bool Next()
      {
         _currentRow++;
         return _currentRow < _data.Rows.Count;
      }
      
      public Task<bool> NextAsync() => Task.FromResult(Next());

      /// <summary>
      /// Does nothing when no table is held, so a second Close or a Dispose after Close has no
      /// further effect.
      /// </summary>
      public void Close()
      {
         if (_data != null)
         {
            _data.Clear();
            _data = null;
         }        
      }

      /// <summary>
      /// Columns are 1-based here and in every Read overload, so column 1 maps to DataTable index
      /// 0.
      /// </summary>
      public bool IsNull(int col)
      {
         return _data.Rows[_currentRow].IsNull(col - 1);
      }

      public void Read(int col, out bool value)
      {
         value = Convert.ToBoolean(_data.Rows[_currentRow][col - 1]);
      }

      public void Read(int col, out int value)
      {
         value = Convert.ToInt32(_data.Rows[_currentRow][col - 1]);
      }

      public void Read(int col, out long value)
      {
         value = Convert.ToInt64(_data.Rows[_currentRow][col - 1]);
      }

      public void Read(int col, out decimal value)
      {
         value = Convert.ToDecimal(_data.Rows[_currentRow][col - 1]);
      }

      public void Read(int col, out string value)
      {
         value = Convert.ToString(_data.Rows[_currentRow][col - 1]);
      }

      public void Read(int col, out DateTime value)
      {
         value = Convert.ToDateTime(_data.Rows[_currentRow][col - 1]);
      }

      /// <summary>
      /// Uses a direct cast instead of Convert, so the stored value must already be a boxed
      /// TimeSpan; DBNull throws InvalidCastException.
      /// </summary>
      public void Read(int col, out TimeSpan value)
      {
         var x = _data.Rows[_currentRow][col - 1];
         value = (TimeSpan)x;
      }

      public void Read(int col, out double value)
      {
         value = Convert.ToDouble(_data.Rows[_currentRow][col - 1]);
      }

      /// <summary>
      /// Any value that is not a byte array, DBNull included, gives null instead of an exception.
      /// </summary>
      public void Read(int col, out byte[] value)
      {
         if (_data.Rows[_currentRow][col - 1] is byte[] blobValue)
         {
            value = blobValue;
            return;
         }          
         value = null;
      }

      public void Dispose() => Close();

      /// <summary>
      /// The nullable overloads test IsNull first because Convert on DBNull throws; otherwise they
      /// delegate to the matching non-nullable Read.
      /// </summary>
      public void Read(int column, out bool? value)
      {
         if (IsNull(column))
         {
            value = null;
            return;
         }
         Read(column, out bool val);
         value = val;
      }

      public void Read(int column, out int? value)
      {
         if (IsNull(column))
         {
            value = null;
            return;
         }
         Read(column, out int val);
         value = val;
      }

      public void Read(int column, out long? value)
      {
         if (IsNull(column))
         {
            value = null;
            return;
         }
         Read(column, out long val);
         value = val;
      }

      public void Read(int column, out decimal? value)
      {
         if (IsNull(column))
         {
            value = null;
            return;
         }
         Read(column, out decimal val);
         value = val;
      }

      public void Read(int column, out DateTime? value)
      {
          if (IsNull(column))
          {
             value = null;
             return;
          }
          Read(column, out DateTime val);
          value = val;
      }

      public void Read(int column, out TimeSpan? value)
      {
         if (IsNull(column))
         {
            value = null;
            return;
         }
         Read(column, out TimeSpan val);
         value = val;
      }

      public void Read(int column, out double? value)
      {
         if (IsNull(column))
         {
            value = null;
            return;
         }
         Read(column, out double val);
         value = val;
      }

      /// <summary>
      /// The ordinal is 0-based, which matches Value's columnIndex rather than the 1-based Read
      /// methods.
      /// </summary>
      public int GetValueOrdinal(string columnName) => _data.Columns[columnName].Ordinal;

      /// <summary>
      /// Unlike Read, columnIndex is 0-based here. A null or DBNull value gives a null Cell; any
      /// other value goes to NonNullValue for the requested type.
      /// </summary>
      public Cell Value(int columnIndex, DBDataTypes dataType)
      {
         var x = _data.Rows[_currentRow][columnIndex];
         return x == null || x == DBNull.Value ? null : NonNullValue(columnIndex, dataType);
      }
      
      /// <summary>
      /// String, bool and time use direct casts, so the stored type must match exactly, while date,
      /// instant and numeric go through Convert. Any other requested type is checked against
      /// DBTypeBinary by Cell.CheckExpectedValue before the cast to byte[], and each result becomes
      /// a Cell by implicit conversion.
      /// </summary>
      private Cell NonNullValue(int columnIndex, DBDataTypes dataType)
      {
         switch (dataType)
         {
            case DBDataTypes.DBTypeString: return (string)_data.Rows[_currentRow][columnIndex];
            case DBDataTypes.DBTypeBool:         return (bool?)(bool)_data.Rows[_currentRow][columnIndex];
            case DBDataTypes.DBTypeDate:        return (DateTime?)Convert.ToDateTime(_data.Rows[_currentRow][columnIndex]);
            case DBDataTypes.DBTypeInstant:    return (DateTime?)Convert.ToDateTime(_data.Rows[_currentRow][columnIndex]);
            case DBDataTypes.DBTypeNumeric:     return (decimal?)Convert.ToDecimal(_data.Rows[_currentRow][columnIndex]);
            case DBDataTypes.DBTypeTime:        return (TimeSpan?)(TimeSpan)_data.Rows[_currentRow][columnIndex];
            default:
               Cell.CheckExpectedValue(DBDataTypes.DBTypeBinary, dataType);
               return (byte[])_data.Rows[_currentRow][columnIndex];
         }
      }

   }
}
