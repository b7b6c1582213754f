/*
 * Holds two lists that start empty: compiled items, and long identifiers exposed as Deleted. The
 * setters are private, so callers can add to or clear either list but cannot replace it, and
 * neither property is ever null after construction.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Velvizo.Database.Structure;

namespace Velvizo.Database.Impact
{
	public sealed class BinariesBundle
	{
		private List<CompiledItem> _items;

		private List<long> _deleted;

		public List<CompiledItem> Items
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _items;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				_items = value;
			}
		}

		public List<long> Deleted
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _deleted;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				_deleted = value;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public BinariesBundle()
		{
			_items = new List<CompiledItem>();
			_deleted = new List<long>();
		}
	}
}
