/*
 * Thin wrappers that run Npgsql commands synchronously or asynchronously, returning scalar results
 * as long.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;
using Npgsql;

namespace Velvizo.Adapters.PostgreSql
{
	internal static class PostgresDebug
	{
		
		public static void ExecuteNonQuery(NpgsqlCommand cmd)
		{
			cmd.ExecuteNonQuery();
			return;
		}

		public static async Task ExecuteNonQueryAsync(NpgsqlCommand cmd)
		{
			await cmd.ExecuteNonQueryAsync();
			return;
		}

		public static void ExecuteScalar(NpgsqlCommand cmd,out long result)
		{
			object content = 	cmd.ExecuteScalar();
			result = ConvertToLong(content);

			return;
		}

		public static async Task<long> ExecuteScalarAsync(NpgsqlCommand cmd)
		{
			object content = 	await cmd.ExecuteScalarAsync();
			
			return ConvertToLong(content);
		}
		
		/// <summary>
		/// A null scalar, as when the query returns no rows, becomes 0. Any other value goes
		/// through Convert.ToInt64.
		/// </summary>
		static long ConvertToLong(object instance)
		{
			if(instance == null)
			{
				return 0L;
			}

			return Convert.ToInt64(instance);
		}
	}
}
