/*
 * Runs a cursor query against PostgreSQL and serves its rows one at a time from memory. Open has
 * the builder produce SQL text and numbered parameters from the specs. It then runs that SQL on
 * the connection and transaction that _db supplies, and loads every row into a DataTable. Next
 * walks a row index over that table, and the Read overloads and Value convert columns of the
 * current row. Close or Dispose drops the table.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Npgsql;
using Velvizo.Extensibility.Operation;
using Velvizo.Database;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;

namespace Velvizo.Adapters.PostgreSql
{
	sealed class PostgresCursor : ICursor
	{
		readonly PostgresConnection _db;
		readonly CodeCursorBuilder _builder;
		/// <summary>
		/// Holds the whole result after Open. It is null before Open and after Close, so Next,
		/// IsNull, Read and Value all need an open cursor.
		/// </summary>
		DataTable _data;
		/// <summary>
		/// Index of the current row in _data. The value -1 means before the first row, so the first
		/// Next moves to row 0.
		/// </summary>
		int _currentRow;

		readonly CursorSpecs q;

		internal PostgresCursor(PostgresConnection db,CursorSpecs specs)
		{
			_builder = new CodeCursorBuilder();	
			_currentRow = -1;
			_db = db;
			q = specs;
			return;
		}

		public CursorSpecs Specs
		{
			get { return q; }
		}

		public void Open()
		{
			Clear();
			// Resetting the index lets a reopened cursor start before its first row again.
			_currentRow = -1;
			_builder.OpenCursor(Specs,_db);

			// The command is bound to the connection and transaction returned by _db, so the query
			// runs inside that transaction.
			using(var npgSqlCommand = new NpgsqlCommand(_builder.ToString(),_db.GetConnection(),_db.GetSQLTransaction()))
			{
				using(var adapter = new NpgsqlDataAdapter(npgSqlCommand))
				{
					// Parameters are keyed by number, and ParameterName turns each number into the
					// name used in the generated SQL. A null cell adds no parameter at all.
					foreach(var keyValue in _builder.Parameters)
					{
							AddParameterIfNonNull(npgSqlCommand,keyValue.Key,keyValue.Value);
					}
					var dataSet = new DataSet();

					// Fill reads every row into memory before returning, so later Next and Read
					// calls never touch the database.
					adapter.Fill(dataSet,"Cursor");
					_data = dataSet.Tables["Cursor"];
				}
			}
			return;
		}

		public Task OpenAsync()
		{
			// Runs synchronously; the returned task is already complete.
			Open();
			return Task.FromResult<int>(0);
		}

		private void Clear()
		{
			_builder.Clear();
		}

		private void AddParameterIfNonNull(NpgsqlCommand cmd,int paramNbr,Cell value)
		{
			if(value != null)
			{
				var param = new NpgsqlParameter(CodeCursorBuilder.ParameterName(paramNbr),value.BoxedValue());
				cmd.Parameters.Add(param);
			}
			return;
		}

		public bool Next() 
		{
			// Example: with 2 rows the calls return true (row 0), then true (row 1), then false
			// with _currentRow at 2.
			_currentRow += 1;
			return _currentRow < _data.Rows.Count;
		}
	
		public Task<bool> NextAsync()
		{
			return Task.FromResult<bool>(Next());
		}

		public void Close()
		{
			if(_data != null)
			{
				_data.Clear();
				_data = null;
			}
			return;
		}

		/// <summary>
		/// Column numbers in IsNull and the Read overloads are 1-based: col 1 reads DataTable
		/// column 0.
		/// </summary>
		public bool IsNull(int col) 
		{
			return _data.Rows[_currentRow].IsNull(col-1);
		}

		public void Read(int col,out bool value) 
		{
			value = Convert.ToBoolean(_data.Rows[_currentRow][col-1]);
			return;
		}

		public void Read(int col,out int value) 
		{
			value = Convert.ToInt32(_data.Rows[_currentRow][col-1]);
			return;
		}

		public void Read(int col,out long value) 
		{
			value = Convert.ToInt64(_data.Rows[_currentRow][col-1]);
			return;
		}
		
		public void Read(int col,out decimal value) 
		{
			value = Convert.ToDecimal(_data.Rows[_currentRow][col-1]);
			return;
		}		

		public void Read(int col,out string value)
		{
			// A DBNull cell gives an empty string here rather than null; use IsNull to tell the
			// two apart.
			value = Convert.ToString(_data.Rows[_currentRow][col-1]);
			return;
		}

		public void Read(int col,out DateTime value)
		{
			value = Convert.ToDateTime(_data.Rows[_currentRow][col-1]);
			return;
		}

		public void Read(int col,out TimeSpan value)
		{
			var content = _data.Rows[_currentRow][col-1];
			// Unlike the other readers this is a direct cast, so the stored value must already be
			// a TimeSpan. A DBNull cell throws here.
			value = (TimeSpan) content;
			return;
		}

		public void Read(int col,out double value) 
		{
			value = Convert.ToDouble(_data.Rows[_currentRow][col-1]);
			return;
		}

		public void Read(int col,out byte[] value)
		{
			var content = _data.Rows[_currentRow][col-1];
 
			// Any non-binary content, DBNull included, yields null.
			if(content is byte[])
			{
				value = (byte[]) content;
			}
			else
			{
				value = null;
			}
			return;
		}

		public void Dispose()
		{
			// After the first Close, _data is null, so further calls do nothing.
			Close();
			return;
		}

		public void Read(int column,out bool? value)
		{
			// The null check comes first because the plain reader would throw on DBNull; the same
			// pattern holds in each nullable overload below.
			if(IsNull(column))
			{
				value = null;
			}
			else
			{
				bool result;
				Read(column,out result);
				value = result;
			}
			return;		
		}

		public void Read(int column,out int? value)
		{
			if(IsNull(column))
			{
				value = null;
			}
			else
			{
				int result;
				Read(column,out result);
				value = result;
			}
			return;		
		}

		public void Read(int column,out long? value)
		{
			if(IsNull(column))
			{
				value = null;
			}
			else
			{
				long result;
				Read(column,out result);
				value = result;
			}
			return;				
		}

		public void Read(int column,out decimal? value)
		{
			if(IsNull(column))
			{
				value = null;
			}
			else
			{
				decimal result;
				Read(column,out result);
				value = result;
			}
			return;							
		}
		
		public void Read(int column,out DateTime? value)
		{
			if(IsNull(column))
			{
				value = null;
			}
			else
			{
				DateTime result;
				Read(column,out result);
				value = result;
			}
			return;										
		}
		
		public void Read(int column,out TimeSpan? value)
		{
			if(IsNull(column))
			{
				value = null;
			}
			else
			{
				TimeSpan result;
				Read(column,out result);
				value = result;
			}
			return;																
		}

		public void Read(int column,out double? value)
		{
			if(IsNull(column))
			{
				value = null;
			}
			else
			{
				double result;
				Read(column,out result);
				value = result;
			}
			return;																			
		}

		public int GetValueOrdinal(string columnName)
		{
			// Returns the 0-based ordinal. That matches Value, but it is one less than the number
			// the Read overloads expect.
			return _data.Columns[columnName].Ordinal;
		}

		/// <summary>
		/// Unlike Read, columnIndex here is 0-based. DBNull or null content becomes a null Cell
		/// before any type conversion is tried.
		/// </summary>
		public Cell Value(int columnIndex, DBDataTypes dataType)
		{
			var content = _data.Rows[_currentRow][columnIndex];

			if(content == null || content == DBNull.Value)
			{
				return null;
			}

			return NonNullValue(columnIndex,dataType);
		}

		private Cell NonNullValue(int columnIndex,DBDataTypes dataType)
		{
			var content = _data.Rows[_currentRow][columnIndex];
			
			// Each branch's value becomes a Cell through implicit conversion. Instant and Date
			// both read as DateTime, and every unlisted type falls to the binary branch.
			switch(dataType)
			{
				case DBDataTypes.DBTypeBool: 
					return (bool?) content;
					
				case DBDataTypes.DBTypeInstant:  
				case DBDataTypes.DBTypeDate:
					return Convert.ToDateTime(content);

				case DBDataTypes.DBTypeTime:
					return (TimeSpan?) content;

				case DBDataTypes.DBTypeNumeric:
					return Convert.ToDecimal(content);
				
				case DBDataTypes.DBTypeString:
					return (string) content;

				default:
					Cell.CheckExpectedValue(DBDataTypes.DBTypeBinary,dataType);
					return (byte[]) content;
			}
		}

	}
}
