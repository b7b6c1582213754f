/*
 * Pairs an adapter type with a created adapter instance; ToString returns the adapter's name, so a
 * list of options displays by name, and it throws if Adapter was never set.
 */
using System.Runtime.CompilerServices;
using Velvizo.Database.Interfaces;

namespace Velvizo.Database.Manager
{
	public sealed class AdapterOption
	{
		private DatabaseAdapterType _adapterType;

		private IAdapter _adapter;

		public DatabaseAdapterType AdapterType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _adapterType;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_adapterType = value;
			}
		}

		public IAdapter Adapter
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _adapter;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_adapter = value;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			return Adapter.Name;
		}
	}
}
