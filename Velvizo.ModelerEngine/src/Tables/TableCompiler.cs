/*
 * Turns a TableInfo description into a CompiledTable. Compile creates a fresh result with the id
 * and name given to the constructor, then registers fields, primary key positions, indexes and
 * foreign keys from the TableInfo, in that order. The Add steps write into the field that Compile
 * sets, so they only work after it has run, and each Compile call starts a new CompiledTable.
 */
using System.Runtime.CompilerServices;
using Velvizo.Execution.Compiling.Deployment.Database;

namespace Velvizo.ModelerEngine.Tables
{
	internal sealed class TableCompiler
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public TableCompiler(TableInfo table, long tableId, string tableName)
		{
			_table = table;
			_tableId = tableId;
			_tableName = tableName;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CompiledTable Compile()
		{
			_compiling = new CompiledTable()
			{
				Id = _tableId,
				Name = _tableName
			};
			AddFields();
			AddPrimaryKey();
			AddIndexes();
			AddForeignKeys();
			return _compiling;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddFields()
		{
			foreach (var field in _table.Fields.Values)
				_compiling.RegisterField(field.Name, field.FieldNbr, field.AutoNumber, field.AutoStart, field.DataType, field.MaxLen);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddPrimaryKey()
		{
			// Positions are registered in the order the TableInfo enumerates them.
			foreach (int position in _table.PrimaryKeyPositions)
				_compiling.RegisterPrimaryKeyPosition(position);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddIndexes()
		{
			foreach (var index in _table.Indexes.Values)
				_compiling.RegisterIndex(index.IndexNbr, index.Name);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddForeignKeys()
		{
			foreach (var fk in _table.ForeignKeys.Values)
				_compiling.RegisterForeignKey(fk.Name, fk.FKNbr, fk.TableToId);
		}

		private readonly TableInfo _table;
		private readonly long _tableId;
		private readonly string _tableName;
		private CompiledTable _compiling;
	}
}
