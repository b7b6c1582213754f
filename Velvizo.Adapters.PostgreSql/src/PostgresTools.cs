/*
 * Renames a PostgreSQL database after checking pg_stat_activity for sessions on it. RenameDatabase
 * throws ArgumentException with the message from UsersConnected when any session row is found.
 * Otherwise it issues ALTER DATABASE with both names quoted as identifiers.
 */
using System;
using System.Runtime.CompilerServices;
using Npgsql;

namespace Velvizo.Adapters.PostgreSql;

internal sealed class PostgresTools
{

    private sealed class BackupFileInfo
    {

        public string? LogicalName { get; set; }

        public string? PhysicalName { get; set; }

    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void RenameDatabase(NpgsqlConnection cnx, string name, string newName)
	{
		if (UsersConnected(cnx, name, out var error))
            throw new ArgumentException(error);

        RenameDatabaseValidated(cnx, name, newName);
	}

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool UsersConnected(NpgsqlConnection cnx, string dbName, out string error)
	{
		var sb = new System.Text.StringBuilder();
		_ = sb.Append("SELECT ");
		_ = sb.Append("VSESSION.pid ");
		_ = sb.Append("FROM pg_stat_activity VSESSION ");
		_ = sb.Append("WHERE VSESSION.datname = @name ");
		using var cmd = new NpgsqlCommand(sb.ToString(), cnx);
		_ = cmd.Parameters.AddWithValue("@name", dbName);
        using var reader = cmd.ExecuteReader();
        // Any row at all counts as a connected user, and the pids are not inspected.
        if (reader.HasRows)
        {
            error = "ALTER DATABASE requiere acceso exclusivo a la base de datos";
            return true;
        }
        else
        {
            error = "";
            return false;
        }
	}

    [MethodImpl(MethodImplOptions.NoInlining)]
    static void RenameDatabaseValidated(NpgsqlConnection cnx, string name, string newName)
	{
		using var cmd = new NpgsqlCommand(
            string.Format(System.Globalization.CultureInfo.InvariantCulture,
            "ALTER DATABASE {0} RENAME TO {1}", QuoteIdentifier(name), QuoteIdentifier(newName)), cnx
        );
        PostgresDebug.ExecuteNonQuery(cmd);
	}

    /// <summary>
    /// Wraps the name in double quotes and doubles any inner quote, so the name a"b becomes "a""b"
    /// and cannot end the identifier early.
    /// </summary>
    static string QuoteIdentifier(string? identifier)
        => "\"" + (identifier ?? string.Empty).Replace("\"", "\"\"") + "\"";
}
