/*
 * Runs a multi-statement script held in one command's text. FbScript splits the text into separate
 * statements, and each statement runs as its own command on the source command's connection and
 * transaction, with the source's parameters copied onto it. The sync and async methods follow the
 * same path.
 */
using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Isql;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velvizo.Adapters.Firebird
{
	internal static class FbCommandExtension
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ExecuteBatch(this FbCommand cmd)
		{
			FbScript script = new FbScript(cmd.CommandText);
			script.Parse();
			foreach (var statement in script.Results)
			{
				// Statements run in script order. An exception from one statement ends the loop,
				// so later statements never run, and earlier ones stay pending in the shared
				// transaction.
				using (var sqlCommand = new FbCommand(statement.Text, cmd.Connection, cmd.Transaction))
				{
					CopyParameters(cmd, sqlCommand);
					sqlCommand.ExecuteNonQuery();
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static async Task ExecuteBatchAsync(this FbCommand cmd)
		{
			FbScript script = new FbScript(cmd.CommandText);
			script.Parse();
			foreach (var statement in script.Results)
			{
				using (var sqlCommand = new FbCommand(statement.Text, cmd.Connection, cmd.Transaction))
				{
					CopyParameters(cmd, sqlCommand);
					await sqlCommand.ExecuteNonQueryAsync();
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void CopyParameters(FbCommand source, FbCommand inner)
		{
			foreach (FbParameter parameter in source.Parameters)
			{
				// Every source parameter is added to every statement, even one that does not use
				// it. Only the name and value carry over, so each type is inferred again from the
				// value.
				inner.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
			}
		}
	}
}
