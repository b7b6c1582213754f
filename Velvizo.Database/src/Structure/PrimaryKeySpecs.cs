/*
 * Keeps a table's primary key as an ordered list of positions, each a field id with a sort
 * direction, appended one at a time. GetCopy copies every position, and validation against the
 * table is passed to SpecsValidator.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.Database.Structure
{
	internal sealed class PrimaryKeySpecs : IPrimaryKeySpecs
	{
		/// <summary>
		/// Position order is key column order.
		/// </summary>
		private readonly List<IIndexPositionSpecs> _positions;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public PrimaryKeySpecs()
		{
			_positions = new List<IIndexPositionSpecs>();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IPrimaryKeySpecs GetCopy()
		{
			PrimaryKeySpecs copy = new();
            foreach (var position in _positions)
            {
                copy._positions.Add(position.GetCopy());
            }
            return copy;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AppendPosition(int fieldId, bool descending)
		{
			IIndexPositionSpecs position = new IndexPositionSpecs()
			{
				FieldId = fieldId,
				Descending = descending
			};
			_positions.Add(position);
		}

		public IReadOnlyList<IIndexPositionSpecs> Positions
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => _positions;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsEqual(IPrimaryKeySpecs other)
		{
			// Compares counts, then field ids position by position, stopping at the first
			// mismatch. Descending takes no part, so [field 1 ascending] and [field 1 descending]
			// are equal.
			if (_positions.Count != other.Positions.Count)
			{
				return false;
			}
			bool found = false;
			for (int i = 0; i < _positions.Count && !found; i++)
			{
				found = _positions.ElementAt(i).FieldId != other.Positions.ElementAt(i).FieldId;
			}
			return !found;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsValid(ITableSpecs tableSpecs, out string errorMessage)
		{
			return SpecsValidator.IsValid(this, tableSpecs, out errorMessage);
		}
	}
}
