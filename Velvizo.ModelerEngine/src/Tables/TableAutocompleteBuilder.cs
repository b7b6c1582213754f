/*
 * Gathers the names of one table's fields, foreign keys and indexes for autocompletion. Each
 * LoadMembers call reads rows of a solution catalog table whose field 1 equals the table id given
 * to the constructor, and adds each name with its entry type to a shared sorted dictionary.
 * LoadTableMembers fills all three kinds and then appends them in key order to the caller's list.
 * LoadFieldsOnly fills just the fields and copies them into a caller's dictionary instead.
 */
using System.Collections.Generic;
using Velvizo.Database.Interfaces;
using System.Runtime.CompilerServices;
using Velvizo.ModelerEngine.Code;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Tables
{
	internal sealed class TableAutocompleteBuilder
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public TableAutocompleteBuilder(List<AutocompleteEntry> results, long tableId)
		{
			_set = new SortedDictionary<string, AutocompleteEntryType>();
			_results = results;
			_tableId = tableId;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void LoadTableMembers(IConnection db)
		{
			LoadMembers(db, SolutionDbBuilder.TablesEnum.Field, AutocompleteEntryType.Field);
			LoadMembers(db, SolutionDbBuilder.TablesEnum.ForeignKey, AutocompleteEntryType.ForeignKey);
			LoadMembers(db, SolutionDbBuilder.TablesEnum.Index, AutocompleteEntryType.Index);
			PrintResults();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void LoadFieldsOnly(IConnection db, SortedDictionary<string, AutocompleteEntryType> set)
		{
			LoadMembers(db, SolutionDbBuilder.TablesEnum.Field, AutocompleteEntryType.Field);
			foreach (var val in _set)
				set.Add(val.Key, val.Value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadMembers(IConnection db, SolutionDbBuilder.TablesEnum table, AutocompleteEntryType entryType)
		{
			long tableId = SolutionDbBuilder.GetTableId(table);
			using (ICursor cursor = db.CreateCursor(tableId, 0, 0))
			{
				cursor.Specs.AddField(3);
				cursor.Specs.AddEqualCondition(1, _tableId);
				cursor.Open();
				while (cursor.Next())
				{
					cursor.Read(1, out string name);
					// Add throws ArgumentException for a name already present. A field and an
					// index with the same name fail here, and so does a second load on the same
					// instance.
					_set.Add(name, entryType);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PrintResults()
		{
			foreach (var val in _set)
				_results.Add(new AutocompleteEntry(val.Key, val.Value));
		}

		private readonly List<AutocompleteEntry> _results;
		private readonly long _tableId;
		private readonly SortedDictionary<string, AutocompleteEntryType> _set;
	}
}
