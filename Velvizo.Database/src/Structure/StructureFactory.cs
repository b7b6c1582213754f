/*
 * Hands out fresh, empty structure objects behind their interfaces, so code outside the assembly
 * can obtain IndexSpecs and PrimaryKeySpecs, which are internal. Each call returns a new instance;
 * nothing is cached or shared.
 */
using System.Runtime.CompilerServices;

namespace Velvizo.Database.Structure
{
	public static class StructureFactory
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IDatabaseSpecs CreateDatabaseSpecs()
		{
			return new DatabaseSpecs();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IDatabaseSpecsBuilder CreateDatabaseSpecsBuilder()
		{
			return new DatabaseSpecsBuilder();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IFieldSpecs CreateFieldSpecs()
		{
			return new FieldSpecs();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IForeignKeySpecs CreateForeignKeySpecs()
		{
			return new ForeignKeySpecs();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IIndexSpecs CreateIndexSpecs()
		{
			return new IndexSpecs();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IPrimaryKeySpecs CreatePrimaryKeySpecs()
		{
			return new PrimaryKeySpecs();
		}

		/// <summary>
		/// The four values go straight to the TableSpecs constructor in the same order.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ITableSpecs CreateTableSpecs(long tableId, string tableName, long packageId, string packageName)
		{
			return new TableSpecs(tableId, tableName, packageId, packageName);
		}
	}
}
