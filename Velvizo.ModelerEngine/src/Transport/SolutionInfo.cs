/*
 * Reads a solution's id and name from the master database by looking up one row whose field 1
 * equals the solution id.
 */
using Velvizo.Database.Interfaces;
using System.Runtime.CompilerServices;

namespace Velvizo.ModelerEngine.Transport
{
	public sealed class SolutionInfo
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static SolutionInfo GetFromMaster(IConnection db, long solutionId)
		{
			var info = new SolutionInfo();
			// Returns null rather than a half-filled object when no row matches.
			return info.LoadFromMaster(solutionId, db) ? info : null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool LoadFromMaster(long solutionId, IConnection db)
		{
			long solutionTableId = 2;
			using (ICursor cursor = db.CreateCursor(solutionTableId, 0, 1))
			{
				cursor.Specs.AddField(1);
				cursor.Specs.AddField(2);
				cursor.Specs.AddEqualCondition(1, solutionId);
				cursor.Open();
				// Only the first matching row is read; when nothing matches, Id and Name keep
				// their previous values.
				if (cursor.Next())
				{
					Id = solutionId;
					cursor.Read(2, out string name);
					Name = name;
					return true;
				}
				return false;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SolutionInfo()
		{
		}

		public long Id
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public string Name
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}
	}
}
