/*
 * Creates database adapters from an adapter type by dispatching to the factory for each supported
 * engine. The other methods build on CreateAdapter: one overload also sets connection data, and
 * the rest create a fresh adapter just to list it, read its name or read what it supports.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Velvizo.Adapters.Firebird;
using Velvizo.Adapters.PostgreSql;
using Velvizo.Adapters.SqlServer;
using Velvizo.CommonUI;
using Velvizo.Database.Interfaces;
using Velvizo.MemoryDB.Adapter;

namespace Velvizo.Database.Manager
{
	public static class DatabaseManager
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IAdapter CreateAdapter(ICommonNode node, DatabaseAdapterType driverType)
		{
			switch (driverType)
			{
			case DatabaseAdapterType.SqlServer:
				return SQLServerFactory.CreateAdapter(node);
			case DatabaseAdapterType.PostgreSQL:
				return PostgresFactory.CreateAdapter(node);
			case DatabaseAdapterType.Firebird:
				return FireFactory.CreateAdapter(node);
			// The in-memory adapter is built without the node argument.
			case DatabaseAdapterType.MemoryDB:
				return MemFactory.CreateAdapter();
			// Any enum value without a case, including values cast from unlisted integers, ends
			// here.
			default:
				throw new ArgumentException("Invalid DatabaseAdapterType.");
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IAdapter CreateAdapter(ICommonNode node, DatabaseAdapterType driverType, string server, bool integrated, string user, string password)
		{
			IAdapter tx = CreateAdapter(node, driverType);
			// Connection data is set only after the adapter exists, so an invalid type throws
			// before any credentials are handed on.
			tx.SetConnectionData(server, integrated, user, password);
			return tx;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static List<AdapterOption> ListAdapters(ICommonNode node)
		{
			List<AdapterOption> list = new List<AdapterOption>();
			// The list holds Firebird, SQL Server and PostgreSQL in that order; the in-memory
			// adapter is not offered here.
			AddAdapter(node, list, DatabaseAdapterType.Firebird);
			AddAdapter(node, list, DatabaseAdapterType.SqlServer);
			AddAdapter(node, list, DatabaseAdapterType.PostgreSQL);
			return list;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void AddAdapter(ICommonNode node, List<AdapterOption> list, DatabaseAdapterType type)
		{
			list.Add(new AdapterOption
			{
				AdapterType = type,
				Adapter = CreateAdapter(node, type)
			});
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetAdapterName(ICommonNode node, DatabaseAdapterType type)
		{
			// A new adapter is created on every call only to read its name.
			IAdapter adapter = CreateAdapter(node, type);
			return adapter.Name;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IAdapterSpecs GetSupported(ICommonNode node, DatabaseAdapterType type)
		{
			IAdapter adapter = CreateAdapter(node, type);
			return adapter.Supports;
		}
	}
}
