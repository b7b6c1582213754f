/*
 * Static helpers that run an FbCommand. The non-query pair executes the command as a batch, and
 * the scalar pair returns its first result converted to a long.
 */
using System;
using System.Threading.Tasks;
using FirebirdSql.Data.FirebirdClient;

namespace Velvizo.Adapters.Firebird
{
   sealed class FireDebug
   {
      public static void ExecuteNonQuery(FbCommand cmd)
      {
         cmd.ExecuteBatch();
      }

      public static async Task ExecuteNonQueryAsync(FbCommand cmd)
      {
         await cmd.ExecuteBatchAsync();
      }

      public static void ExecuteScalar(FbCommand cmd, out long result)
      {
         result = ConvertToLong(cmd.ExecuteScalar());
      }

      public static async Task<long> ExecuteScalarAsync(FbCommand cmd)
      {
         var instance = await cmd.ExecuteScalarAsync();
         return ConvertToLong(instance);
      }

      private static long ConvertToLong(object instance)
      {
         // A null scalar result, for example when no row comes back, yields 0.
         if (instance == null)
            return 0;

         return Convert.ToInt64(instance);
      }
   }
}
