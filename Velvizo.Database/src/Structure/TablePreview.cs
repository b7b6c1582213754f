/*
 * Carries only a table's name and package id, set in the constructor and changeable afterwards
 * through the public setters.
 */
using System.Runtime.CompilerServices;

namespace Velvizo.Database.Structure
{
	public sealed class TablePreview
	{
		public string Name
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;

			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public long PackageId
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;

			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public TablePreview(string name, long packageId)
		{
			Name = name;
			PackageId = packageId;
		}
	}
}
