/*
 * Works out which object ids need to be compiled again, reading tables of a solution database
 * through cursors on the transaction's parent. Build takes the time of the last compile event and
 * seeds a stack with three groups: objects from packages changed after that time, objects compiled
 * after it, and objects whose compiled record has field 4 set. It then walks the dependency table
 * from each seed to add every object that consumes it. BuildAll instead takes every id in the
 * compiled table, with no walk. The result is read through RecompileList, and each call replaces
 * the set built by the call before.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Execution.Server.Front;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Modules.Storage;
using Velvizo.ModelerEngine.Transport;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.ModelerEngine.Modules
{
	internal sealed class CompileListBuilder
	{
		/// <summary>
		/// Cutoff for the "changed since" conditions; Build sets it from the stored event, and
		/// BuildAll sets it to a fixed early date.
		/// </summary>
		private DateTime _lastCompile;
		/// <summary>
		/// Ids still waiting for their consumers to be looked up during the walk.
		/// </summary>
		private Stack<long> _stack;
		/// <summary>
		/// Used first to drop duplicate seeds, then emptied and refilled with every id the walk
		/// visits.
		/// </summary>
		private HashSet<long> _recompile;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CompileListBuilder()
		{
		}
		public IEnumerable<long> RecompileList
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _recompile; }
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Build(ITransaction tx)
		{
			ReadLastCompile(tx);
			RunBuild(tx);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void BuildAll(ITransaction tx)
		{
			_lastCompile = new DateTime(1900, 1, 1);
			LoadAll(tx);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RunBuild(ITransaction tx)
		{
			// Seeding has to finish first, because the walk starts by clearing the set that
			// seeding filled.
			LoadInitialList(tx);
			LoadRecompileDependencies(tx);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ReadLastCompile(ITransaction tx)
		{
			EventRecord ER = EventRecord.Load(tx.Parent, SolutionDbBuilder.EventType.LastCompile);
			_lastCompile = ER.TimeStamp;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadAll(ITransaction tx)
		{
			_recompile = new HashSet<long>();
			// Every row's field 1 goes into the set directly, bypassing the stack, so no consumers
			// are added.
			long compiledTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Compiled);
			long objectId = 0;
			using (ICursor cursor = tx.Parent.CreateCursor(compiledTableId, 1, 0))
			{
				cursor.Specs.AddField(1);
				cursor.Open();
				while (cursor.Next())
				{
					cursor.Read(1, out objectId);
					_recompile.Add(objectId);
				}
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadInitialList(ITransaction tx)
		{
			Initialize();
			LoadRenamedPackages(tx);
			LoadCompiledAfter(tx);
			LoadCompiledWithErrors(tx);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Initialize()
		{
			_stack = new Stack<long>();
			_recompile = new HashSet<long>();
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadRenamedPackages(ITransaction tx)
		{
			foreach (long packageId in GetModifiedPackages(tx))
			{
				AddObjectsPackage(tx, packageId);
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private List<long> GetModifiedPackages(ITransaction tx)
		{
			List<long> packageIds = new List<long>();
			long packageTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Package);
			long packageId = 0;
			using (ICursor cursor = tx.Parent.CreateCursor(packageTableId, 2, 0))
			{
				cursor.Specs.AddField(1);
				// Keeps packages whose field 4 is strictly later than the cutoff; a package
				// stamped exactly at the cutoff is not picked.
				cursor.Specs.AddCondition(4, CursorConditionOperator.Higher, _lastCompile);
				cursor.Open();
				while (cursor.Next())
				{
					cursor.Read(1, out packageId);
					packageIds.Add(packageId);
				}
			}
			return packageIds;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddObjectsPackage(ITransaction tx, long packageId)
		{
			long objectTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);
			long objectId = 0;
			int objectType = 0;
			using (ICursor cursor = tx.Parent.CreateCursor(objectTableId, 1, 0))
			{
				cursor.Specs.AddFieldRange(1, 2);
				// Field 3 of the object table is matched against the package id.
				cursor.Specs.AddEqualCondition(3, packageId);
				cursor.Open();
				while (cursor.Next())
				{
					cursor.Read(1, out objectId);
					cursor.Read(2, out objectType);
					// Objects of type None are left out, so they never
					// seed the walk, though they can still be reached as dependents.
					if (ObjectNeedsRecompile((UserObjectType)objectType))
					{
						AddRecompile(objectId);
					}
				}
			}
		}
		/// <summary>
		/// Returns false only for None; any other
		/// type, including values added to the enum later, counts as needing a compile.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool ObjectNeedsRecompile(UserObjectType type)
		{
			switch (type)
			{
				case UserObjectType.None:
					return false;
			}
			return true;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadCompiledAfter(ITransaction tx)
		{
			long compiledTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Compiled);
			long objectId = 0;
			using (ICursor cursor = tx.Parent.CreateCursor(compiledTableId, 1, 0))
			{
				cursor.Specs.AddField(1);
				// Only records whose field 2 is strictly after the cutoff are added.
				cursor.Specs.AddCondition(2, CursorConditionOperator.Higher, _lastCompile);
				cursor.Open();
				while (cursor.Next())
				{
					cursor.Read(1, out objectId);
					AddRecompile(objectId);
				}
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddRecompile(long objectId)
		{
			// Skipping an id already seen keeps each seed on the stack once, for example an object
			// in a changed package that also has a newer compiled record.
			if (_recompile.Contains(objectId) == false)
			{
				_recompile.Add(objectId);
				_stack.Push(objectId);
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadCompiledWithErrors(ITransaction tx)
		{
			long compiledTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Compiled);
			long objectId = 0;
			using (ICursor cursor = tx.Parent.CreateCursor(compiledTableId, 1, 0))
			{
				cursor.Specs.AddField(1);
				// Rows matching this condition are added whatever their time, so they are compiled
				// again on every Build while it holds.
				cursor.Specs.AddEqualCondition(4, true);
				cursor.Open();
				while (cursor.Next())
				{
					cursor.Read(1, out objectId);
					AddRecompile(objectId);
				}
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadRecompileDependencies(ITransaction tx)
		{
			// Clearing is needed because every seed is already in the set; without it, each popped
			// seed would fail the check below and its consumers would never be loaded.
			_recompile.Clear();
			while (_stack.Count > 0)
			{
				long id = _stack.Pop();
				// An id reached more than once, including through a cycle, is expanded only the
				// first time, so the walk ends. For example, if A is consumed by B and B by A: pop
				// A and push B, pop B and push A, then the second pop of A is skipped.
				if (_recompile.Contains(id) == false)
				{
					_recompile.Add(id);
					LoadRecompileDependencies(tx, id);
				}
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadRecompileDependencies(ITransaction tx, long consumedId)
		{
			long dependencyTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Dependency);
			int consuming = 0;
			using (ICursor cursor = tx.Parent.CreateCursor(dependencyTableId, 1, 0))
			{
				cursor.Specs.AddField(1);
				// Finds rows whose field 2 is the consumed id and pushes field 1 of each without a
				// check, since the loop above drops repeats.
				cursor.Specs.AddEqualCondition(2, consumedId);
				cursor.Open();
				while (cursor.Next())
				{
					cursor.Read(1, out consuming);
					_stack.Push(consuming);
				}
			}
		}
	}
}
