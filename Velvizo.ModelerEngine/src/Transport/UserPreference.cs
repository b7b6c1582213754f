/*
 * Stores and reads per-user preference values, keyed by the current user and a UserPreferenceType.
 * The user is found by matching the node's full user name against field 2 of the User table.
 * GetPreferenceValue only reads, and it returns an empty string when either the user or the
 * preference row is missing. SaveToSolution creates the user row if needed, then updates or
 * inserts the preference row for that user and Type.
 */
using System.Collections.Generic;
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Node;
using Velvizo.Extensibility.Operation;
using System.Runtime.CompilerServices;

namespace Velvizo.ModelerEngine.Transport
{
	internal sealed class UserPreference
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetPreferenceValue(IExecutionNode node, IConnection db, UserPreferenceType type)
		{
			int userId = GetCurrentUser(node, db);
			// With no user row there can be no preference, so the Preference table is not queried.
			if (userId <= 0)
				return "";
			long prefId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Preference);
			using (ICursor cursor = db.CreateCursor(prefId, 0, 1))
			{
				string value = "";
				cursor.Specs.AddField(3);
				cursor.Specs.AddEqualCondition(1, userId);
				cursor.Specs.AddEqualCondition(2, (int)type);
				cursor.Open();
				// Only the first matching row is used; value stays empty when no row matches.
				if (cursor.Next())
					cursor.Read(1, out value);
				return value;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int GetCurrentUser(IExecutionNode platform, IConnection db)
		{
			string userName = platform.GetFullUserName();
			long userTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.User);
			using (ICursor cursor = db.CreateCursor(userTableId, 1, 1))
			{
				cursor.Specs.AddField(1);
				cursor.Specs.AddEqualCondition(2, userName);
				cursor.Open();
				// Returns 0 when the name is not found, which the callers treat as no user.
				if (cursor.Next())
				{
					cursor.Read(1, out int userId);
					return userId;
				}
				return 0;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SaveToSolution(IExecutionNode node, ITransaction tx)
		{
			long userId = GetCurrentUser(node, tx.Parent);
			// A missing user is inserted first so that the preference row has a user id for field
			// 1; Insert hands back the new id through userId.
			if (userId == 0)
				SaveUser(node, tx, out userId);
			var data = new Dictionary<int, Cell>
			{
				{ 1, (long?)userId },
				{ 2, (int)Type },
				{ 3, Value }
			};
			long prefTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Preference);
			// Exists decides between updating the row already held for this user and type and
			// inserting a new one.
			if (Exists(tx, userId, (int)Type))
				tx.GetTable(prefTableId).Editor.Update(data);
			else
				tx.GetTable(prefTableId).Editor.Insert(data, out _);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool Exists(ITransaction tx, long userId, int typeId)
		{
			long prefTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Preference);
			using (ICursor cursor = tx.Parent.CreateCursor(prefTableId, 0, 1))
			{
				cursor.Specs.AddField(1);
				cursor.Specs.AddEqualCondition(1, userId);
				cursor.Specs.AddEqualCondition(2, typeId);
				cursor.Open();
				return cursor.Next();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SaveUser(IExecutionNode node, ITransaction tx, out long userId)
		{
			string userName = node.GetFullUserName();
			var data = new Dictionary<int, Cell>
			{
				{ 2, userName }
			};
			long userTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.User);
			tx.GetTable(userTableId).Editor.Insert(data, out userId);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public UserPreference()
		{
		}

		public UserPreferenceType Type
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public string Value
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}
	}
}
