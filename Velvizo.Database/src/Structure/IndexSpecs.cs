/*
 * Describes one table index: an id, a name, a uniqueness flag and an ordered list of positions,
 * each pairing a field id with a sort direction. Positions are appended, then edited or removed by
 * list index. Copies are deep. Equality is either functional (uniqueness and positions) or full
 * (also name and id). Validation against the table is passed to SpecsValidator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Velvizo.Database.Structure
{
	[Serializable]
	internal sealed class IndexSpecs : IIndexSpecs, IDatabaseMember
	{
		/// <summary>
		/// Order matters: position 0 is the leading column, and comparisons walk this list by
		/// index.
		/// </summary>
		private readonly List<IIndexPositionSpecs> _positions;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IndexSpecs()
		{
			_positions = new List<IIndexPositionSpecs>();
		}

		#region IIndexSpecs Members

		public int Id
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

		public bool Unique
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IIndexSpecs GetCopy()
		{
			// Each position is copied through its own GetCopy, so editing the copy's positions
			// leaves these untouched.
			IndexSpecs copy = new()
			{
				Id = Id,
				Name = Name,
				Unique = Unique
			};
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

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void EditPosition(int index, int fieldId, bool descending)
		{
			// Mutates the existing position object in place, so list order is kept; an index
			// outside 0..Count-1 throws.
			IIndexPositionSpecs position = _positions.ElementAt(index);
			position.FieldId = fieldId;
			position.Descending = descending;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DeletePosition(int index)
		{
			// Later positions shift down, e.g. deleting index 1 of [a, b, c] leaves [a, c].
			_positions.RemoveAt(index);
		}

		/// <summary>
		/// Returns the live list as a read-only view, so later appends and deletes show through it.
		/// </summary>
		public IReadOnlyList<IIndexPositionSpecs> Positions
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => _positions;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsEqual(IIndexSpecs other)
		{
			return Name == other.Name && Id == other.Id && IsFunctionallyEqual(other);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsFunctionallyEqual(IIndexSpecs other)
		{
			// Name and Id are ignored here, so same-shaped indexes under different names match.
			return Unique == other.Unique && SamePositions(other);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool SamePositions(IIndexSpecs other)
		{
			// The count check keeps the indexed loop from reading past the end of other's list.
			if (_positions.Count != other.Positions.Count)
			{
				return false;
			}
			// Order-sensitive: positions (A, B) and (B, A) are unequal.
			for (int i = 0; i < _positions.Count; i++)
			{
				IIndexPositionSpecs position = _positions[i];
				IIndexPositionSpecs position2 = other.Positions[i];
				if (!position.IsEqual(position2))
				{
					return false;
				}
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsValid(ITableSpecs tableSpecs, out string errorMessage)
		{
			return SpecsValidator.IsValid(this, tableSpecs, out errorMessage);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			return DatabaseSpecs.GetSpecsText(Resources.Index, Name);
		}
		#endregion
	}
}
