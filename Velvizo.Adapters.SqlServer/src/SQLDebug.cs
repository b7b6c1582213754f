/*
 * Thin wrappers around SqlCommand execution. One overload turns any exception into false plus its
 * message; the others let exceptions propagate. Scalar results are read as long, with a null
 * result giving 0.
 */
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace Velvizo.Adapters.SqlServer
  {
  internal static class SQLDebug
    {
    /// <summary>
    /// Catches every exception type, so the caller sees only false and the exception's message.
    /// </summary>
    public static bool ExecuteNonQuery(SqlCommand cmd, out string errorMessage)
      {
      try
        {
        cmd.ExecuteNonQuery();
        errorMessage = "";
        return true;
        }
      catch (Exception e)
        {
        errorMessage = e.Message;
        return false;
        }
      }

    public static void ExecuteNonQuery(SqlCommand cmd)
      {
      cmd.ExecuteNonQuery();
      }

    public static async Task ExecuteNonQueryAsync(SqlCommand cmd)
      {
      await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
      }

    public static void ExecuteScalar(SqlCommand cmd, out long result)
      {
      object obj = cmd.ExecuteScalar();
      result = ConvertToInt(obj);
      }

    public static async Task<long> ExecuteScalarAsync(SqlCommand cmd)
      {
      object obj = await cmd.ExecuteScalarAsync().ConfigureAwait(false);
      return ConvertToInt(obj);
      }

    /// <summary>
    /// ExecuteScalar yields null when the query returns no rows; that case maps to 0 instead of
    /// throwing.
    /// </summary>
    private static long ConvertToInt(object instance)
      {
      if (instance == null)
        return 0;

      return Convert.ToInt64(instance);
      }
    }
  }
