/*
 * Compares the current database with a target description and records the differences in an
 * ImpactSpecs. Calculate stores the connection, target and a fresh result in fields, then
 * RunCalculation runs three package checks followed by three table checks, each adding drops,
 * renames, moves, modifications or additions to the shared result. Only the table checks report
 * progress, through ProgressUpdate. Each call to Calculate overwrites these fields, so one
 * instance handles one calculation at a time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;

namespace Velvizo.Database.Impact
{
	[Serializable]
	public sealed class ImpactCalculator
	{
		private IConnection _db;

		private IDatabaseSpecs _after;

		private ImpactSpecs _result;

		private EventHandler<ImpactStepEventArgs> _progressUpdate;

		private int _totalSteps;

		private int _currentStep;

		public event EventHandler<ImpactStepEventArgs> ProgressUpdate
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			add
			{
				// Lock-free subscription: the combined delegate is swapped in only if the field
				// still holds the value that was read, otherwise the loop retries with the newer
				// value.
				EventHandler<ImpactStepEventArgs> val = _progressUpdate;
				EventHandler<ImpactStepEventArgs> val2;
				do
				{
					val2 = val;
					EventHandler<ImpactStepEventArgs> val3 = (EventHandler<ImpactStepEventArgs>)(object)Delegate.Combine((Delegate)(object)val2, (Delegate)(object)value);
					val = Interlocked.CompareExchange<EventHandler<ImpactStepEventArgs>>(ref _progressUpdate, val3, val2);
				}
				while ((object)val != val2);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			remove
			{
				EventHandler<ImpactStepEventArgs> val = _progressUpdate;
				EventHandler<ImpactStepEventArgs> val2;
				do
				{
					val2 = val;
					EventHandler<ImpactStepEventArgs> val3 = (EventHandler<ImpactStepEventArgs>)(object)Delegate.Remove((Delegate)(object)val2, (Delegate)(object)value);
					val = Interlocked.CompareExchange<EventHandler<ImpactStepEventArgs>>(ref _progressUpdate, val3, val2);
				}
				while ((object)val != val2);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ImpactSpecs Calculate(IConnection db, IDatabaseSpecs after)
		{
			_db = db;
			_result = new ImpactSpecs();
			_after = after;
			// Matches the table loops below: DroppedTables advances once per current table, and
			// ModifiedTables and NewTables once per target table each; e.g. 3 current and 4 target
			// tables give 3 + 4 * 2 = 11 steps.
			_totalSteps = db.TablesPreview.Count + _after.Tables.Count * 2;
			_currentStep = 0;
			return RunCalculation();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private ImpactSpecs RunCalculation()
		{
			DroppedPackages();
			ModifiedPackages();
			NewPackages();
			DroppedTables();
			ModifiedTables();
			NewTables();
			return _result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AdvanceStep()
		{
			_currentStep++;
			// Raises the total if the count runs past it, so a report never shows the current step
			// above the total.
			_totalSteps = Math.Max(_totalSteps, _currentStep);
			_progressUpdate?.Invoke(this, new ImpactStepEventArgs(_currentStep, _totalSteps));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DroppedPackages()
		{
			foreach (KeyValuePair<long, string> packageName in _db.PackageNames)
			{
				if (!_after.Packages.ContainsKey(packageName.Key))
				{
					_result.DropPackagesAdd(packageName.Key);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ModifiedPackages()
		{
			foreach (KeyValuePair<long, string> packageName in _db.PackageNames)
			{
				// A package counts as renamed only when its id exists on both sides and the names
				// differ; ids missing from the target are handled as drops instead.
				if (_after.Packages.TryGetValue(packageName.Key, out var value) && value.PackageName != packageName.Value)
				{
					_result.RenamePackagesAdd(packageName.Key, value.PackageName);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void NewPackages()
		{
			foreach (IPackageSpecs value in _after.Packages.Values)
			{
				if (!_db.PackageNames.ContainsKey(value.PackageId))
				{
					_result.NewPackagesAdd(value);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DroppedTables()
		{
			foreach (long key in _db.TablesPreview.Keys)
			{
				if (!_after.Tables.ContainsKey(key))
				{
					_result.DropTablesAdd(key);
				}
				AdvanceStep();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void NewTables()
		{
			foreach (ITableSpecs value in _after.Tables.Values)
			{
				if (!_db.TablesPreview.ContainsKey(value.Id))
				{
					_result.NewTablesAdd(value.Id, value);
				}
				AdvanceStep();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ModifiedTables()
		{
			foreach (ITableSpecs value in _after.Tables.Values)
			{
				// Only tables whose id exists on both sides are compared; a null from the table
				// calculator means no column-level change is recorded, but rename and move are
				// still checked.
				if (_db.TablesPreview.ContainsKey(value.Id))
				{
					ITableSpecs table = _db.GetTableSpecs(value.Id);
					ImpactTableCalculator impactTableCalculator = new ImpactTableCalculator(_db.Parent, table, value);
					ImpactTableSpecs impactTableSpecs = impactTableCalculator.CalculateImpact();
					if (impactTableSpecs != null)
					{
						_result.ModifyTablesAdd(value.Id, impactTableSpecs);
					}
					CheckRenameAndMove(table, value);
				}
				AdvanceStep();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CheckRenameAndMove(ITableSpecs table, ITableSpecs specs)
		{
			// Name and package are compared independently, so one table can be both renamed and
			// moved in the same result.
			if (table.Name != specs.Name)
			{
				_result.RenameTablesAdd(specs.Id, specs.Name);
			}
			if (table.PackageId != specs.PackageId)
			{
				_result.MoveTablesAdd(specs.Id, specs.PackageId);
			}
		}
	}
}
