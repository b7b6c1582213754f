using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Commands.Domains;
using Velvizo.ModelerEngine.Commands.Solution;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Tables
{
	/// <summary>
	/// Validates and carries out dropping one table's model records, identified by _tableId.
	/// </summary>
	internal sealed class DropTableHelper : IDropHelper
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public DropTableHelper(long tableId)
		{
			_tableId = tableId;
		}

		public bool CodeOnlyConsumers
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return false; }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool ValidateRequest(IConnection db, out string errorMessage)
		{
			// The drop is refused while another table's foreign key targets this one; keys on the
			// table itself do not block it.
			var blockingKeys = ForeignKeysUsingTable(db, _tableId);
			if (blockingKeys.Count > 0)
			{
				// Each entry has the form "table: key" and is listed in the error message.
				errorMessage = DropObject.ObjectListToString(blockingKeys, "Foreign keys using this table as a target");
				return false;
			}
			errorMessage = "";
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static List<string> ForeignKeysUsingTable(IConnection db, long tableToId)
		{
			var error = new List<string>();
			long fkTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.ForeignKey);
			using (ICursor cursor = db.CreateCursor(fkTableId, 1, 6))
			{
				cursor.Specs.AddField(3);
				cursor.Specs.AddEqualCondition(4, tableToId);
				// Excludes self-references, since those keys are removed along with the table.
				cursor.Specs.AddCondition(1, CursorConditionOperator.Different, tableToId);
				// The joins add the owning table's name as the second read column, after the key
				// name.
				cursor.Specs.BaseView.AddForeignKey("Foreign_Key_Table", 2).AddForeignKey("Foreign_Key_Name", 1).Fields.Add(5);
				cursor.Open();
				while (cursor.Next())
				{
					cursor.Read(1, out string name);
					cursor.Read(2, out string tableName);
					error.Add(tableName + ": " + name);
				}
			}
			return error;
		}

		// Execution

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ExecuteValidated(ITransaction tx)
		{
			// Field definitions are detached and deleted first, because the field records that
			// point to them are removed in the next step.
			DeleteFieldDefinitions(tx);
			DeleteTableRecords(tx);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DeleteTableRecords(ITransaction tx)
		{
			// Dependent records come before the records they refer to: positions before their keys
			// and indexes, fields before the table, the object last.
			var keys = new List<SolutionDbBuilder.TablesEnum>
			{
				SolutionDbBuilder.TablesEnum.ForeignKeyPosition,
				SolutionDbBuilder.TablesEnum.ForeignKey,
				SolutionDbBuilder.TablesEnum.IndexPosition,
				SolutionDbBuilder.TablesEnum.Index,
				SolutionDbBuilder.TablesEnum.PrimaryKeyPosition,
				SolutionDbBuilder.TablesEnum.Field,
				SolutionDbBuilder.TablesEnum.Table,
				SolutionDbBuilder.TablesEnum.Dependency,
				SolutionDbBuilder.TablesEnum.Compiled,
				SolutionDbBuilder.TablesEnum.Object
			};
			DropObject.DeleteRecords(tx, keys, _tableId);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DeleteFieldDefinitions(ITransaction tx)
		{
			var list = CollectDefinitions(tx);
			foreach (var pair in list)
				RemoveDefinition(tx, pair.Key, pair.Value);

		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Dictionary<int, int> CollectDefinitions(ITransaction tx)
		{
			// Maps field id to definition id; fields without a definition are skipped.
			var result = new Dictionary<int, int>();
			long fieldTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Field);
			using (ICursor cursor = tx.Parent.CreateCursor(fieldTableId, 0, 0))
			{
				cursor.Specs.AddField(2);
				cursor.Specs.AddField(5);
				cursor.Specs.AddEqualCondition(1, _tableId);
				cursor.Open();
				while (cursor.Next())
				{
					// Column 2 of the cursor is the definition reference; null means the field has
					// no definition of its own.
					if (!cursor.IsNull(2))
					{
						cursor.Read(1, out int fieldId);
						cursor.Read(2, out int definitionId);
						result.Add(fieldId, definitionId);
					}
				}
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RemoveDefinition(ITransaction tx, int fieldId, int definitionId)
		{
			// The field's reference is cleared before the definition is deleted, so no field
			// points at a missing definition.
			ClearFieldReference(tx, fieldId);
			DropDomainHelper.DeleteDefinition(tx, definitionId);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ClearFieldReference(ITransaction tx, int fieldId)
		{
			// Table id and field id identify the row; setting column 5 to null drops the link to
			// the definition.
			var data = new Dictionary<int, Cell>
			{
				{ 1, (long?)_tableId },
				{ 2, (int?)fieldId },
				{ 5,  null }
			};
			long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Field);
			tx.GetTable(tableId).Editor.Update(data);
		}

		private readonly long _tableId;
	}
}
