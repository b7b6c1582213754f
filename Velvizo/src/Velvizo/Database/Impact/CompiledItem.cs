/*
 * Mutable record for one compiled object: its package id and name, its object id, type id and
 * name, and a byte array. Every property is a plain get/set with no checks, so any of them can be
 * left null or zero.
 */
using System.Runtime.CompilerServices;

namespace Velvizo.Database.Impact
{
	public sealed class CompiledItem
	{
		private long _packageId;

		private long _objectId;

		/// <summary>
		/// Stored as the same array reference that was passed in, so later changes to that array by
		/// the caller are visible through Bytecode.
		/// </summary>
		private byte[] _bytecode;

		private int _objectTypeId;

		private string _objectName;

		private string _packageName;

		public long PackageId
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _packageId;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_packageId = value;
			}
		}

		public long ObjectId
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _objectId;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_objectId = value;
			}
		}

		public byte[] Bytecode
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _bytecode;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_bytecode = value;
			}
		}

		public int ObjectTypeId
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _objectTypeId;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_objectTypeId = value;
			}
		}

		public string ObjectName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _objectName;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_objectName = value;
			}
		}

		public string PackageName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _packageName;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_packageName = value;
			}
		}
	}
}
