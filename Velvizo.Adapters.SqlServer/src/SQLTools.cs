/*
 * Copies a SQL Server database under a new name through a backup and a restore on one open
 * connection. RenameDatabase runs the steps in order. It refuses while sessions use the source
 * database, backs the database up into the server's default backup folder and lists the files
 * inside the backup. It then restores those files as a new database whose physical file paths
 * carry the new name, and renames the new database's logical file names to match. Each step
 * returns false with a message as soon as it fails, so a later step runs only after the earlier
 * ones succeed.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace Velvizo.Adapters.SqlServer
{
    internal class SQLTools
    {
        /// <summary>
        /// Returns true only when every step succeeds; on failure errorMessage holds the failing
        /// step's text, and the .bak file can stay on disk because the closing delete runs only on
        /// success.
        /// </summary>
        public static bool RenameDatabase(SqlConnection cnx, string name, string newName, out string errorMessage)
        {
            // Refuses before any backup is taken. The query below counts only sessions on the
            // database named by @dbName.
            if (UsersConnected(cnx, name, out errorMessage))
                return false;

            var backupPath = GetBackupPath(cnx, name);
            // Removes a leftover file from an earlier run; File.Exists and File.Delete look at the
            // path as this process sees it.
            DeleteIfExists(backupPath);

            if (!BackupDatabase(cnx, name, backupPath, out errorMessage))
                return false;

            // Logical and physical names come from the backup itself, so the MOVE clauses name
            // exactly the files it holds.
            var files = ReadBackupFiles(cnx, backupPath);

            if (!RestoreAsNew(cnx, backupPath, name, newName, files, out errorMessage))
                return false;

            // Read from the source database's entry in sys.master_files; the restored copy has the
            // same logical names, which the MODIFY FILE statements match on.
            var files1 = ReadDatabaseFiles(cnx, name);

            if (!RenameLogicalFiles(cnx, name, newName, files1, out errorMessage))
                return false;

            DeleteIfExists(backupPath);
            // errorMessage was last set by RenameLogicalFiles; it is reset so that success always
            // reports an empty message.
            errorMessage = "";
            return true;
        }

        /// <summary>
        /// Any row means at least one session has a dbid equal to this database; only HasRows
        /// decides, and the grouped counts and login names are never read. An unknown name makes
        /// DB_ID return NULL, no row matches, and the result is false.
        /// </summary>
        public static bool UsersConnected(SqlConnection cnx, string dbName, out string error)
        {
            var builder = new StringBuilder();
            builder.Append("SELECT  DB_NAME(dbid) as DBName, COUNT(dbid) as NoOfConnections,");
            builder.Append("loginame as LoginName FROM    sys.sysprocesses WHERE   ");
            builder.Append("dbid = DB_ID(@dbName) group by dbid, loginame");

            using (var command = new SqlCommand(builder.ToString(), cnx))
            {
                command.Parameters.AddWithValue("@dbName", dbName);
                using (var reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        error = "Users connected.";
                        return true;
                    }

                    error = "";
                    return false;
                }
            }
        }

        private static void DeleteIfExists(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
        }

        private class BackupFileInfo
        {
            public string LogicalName { get; set; }
            public string PhysicalName { get; set; }
        }

        /// <summary>
        /// Joins the folder and name with a backslash: folder "D:\Backup" and "Sales" give
        /// "D:\Backup\Sales.bak", while an empty folder gives "\Sales.bak".
        /// </summary>
        private static string GetBackupPath(SqlConnection cnx, string dbName)
        {
            return GetDefaultBackupFolder(cnx) + "\\" + dbName + ".bak";
        }

        /// <summary>
        /// Reads the instance's BackupDirectory registry value through xp_instance_regread, which
        /// returns it in a column named Data; only the first row is used, and an empty string comes
        /// back when there are no rows.
        /// </summary>
        private static string GetDefaultBackupFolder(SqlConnection cnx)
        {
            var builder = new StringBuilder();
            builder.Append("exec master.dbo.xp_instance_regread ");
            builder.Append("N'HKEY_LOCAL_MACHINE', N'Software\\Microsoft\\MSSQLServer\\MSSQLServer',	N'BackupDirectory'");
            using (var command = new SqlCommand(builder.ToString(), cnx))
            using (var reader = command.ExecuteReader())
            {
                if (reader.HasRows)
                {
                    reader.Read();
                    return Convert.ToString(reader.GetValue(reader.GetOrdinal("Data")));
                }

                return "";
            }
        }

        /// <summary>
        /// WITH FORMAT writes a new media header, so the file holds only this backup set, and
        /// RESTORE FILELISTONLY then lists only its files.
        /// </summary>
        private static bool BackupDatabase(SqlConnection cnx, string dbName, string path, out string errorMessage)
        {
            var builder = new StringBuilder();
            builder.Append("BACKUP DATABASE @dbName TO DISK = @path WITH FORMAT");

            using (var command = new SqlCommand(builder.ToString(), cnx))
            {
                command.Parameters.AddWithValue("@dbName", dbName);
                command.Parameters.AddWithValue("@path", path);
                return SQLDebug.ExecuteNonQuery(command, out errorMessage);
            }
        }

        /// <summary>
        /// Finds database_id by name in sys.databases and lists that database's files from
        /// sys.master_files; the columns are read by position with the name first, so the SELECT
        /// order must not change.
        /// </summary>
        private static List<BackupFileInfo> ReadDatabaseFiles(SqlConnection cnx, string dbName)
        {
            var builder = new StringBuilder();
            var list = new List<BackupFileInfo>();
            builder.Append("SELECT name AS LogicalName, ");
            builder.Append("physical_name AS PhysicalName FROM sys.master_files ");
            builder.AppendLine("WHERE database_id = (SELECT database_id FROM sys.databases WHERE name = @dbName)");

            ReadDatabaseFiles(cnx, dbName, builder, list);
            return list;
        }

        private static void ReadDatabaseFiles(SqlConnection cnx, string dbName, StringBuilder builder, List<BackupFileInfo> list)
        {
            using (var command = new SqlCommand(builder.ToString(), cnx))
            {
                command.Parameters.AddWithValue("@dbName", dbName);
                using (var reader = command.ExecuteReader())
                {
                    ReadDatabaseFileRow(list, reader);
                }
            }
        }

        /// <summary>
        /// Adds one entry per row; an empty result leaves the list as it was.
        /// </summary>
        private static void ReadDatabaseFileRow(List<BackupFileInfo> list, SqlDataReader reader)
        {
            if (reader.HasRows)
            {
                while (reader.Read())
                {
                    var info = new BackupFileInfo
                    {
                        LogicalName = Convert.ToString(reader[0]),
                        PhysicalName = Convert.ToString(reader[1])
                    };

                    list.Add(info);
                }
            }
        }

        /// <summary>
        /// RESTORE FILELISTONLY returns one row per database file in the backup; an empty result
        /// gives an empty list.
        /// </summary>
        private static List<BackupFileInfo> ReadBackupFiles(SqlConnection cnx, string path)
        {
            var builder = new StringBuilder();
            var list = new List<BackupFileInfo>();
            builder.Append("RESTORE FILELISTONLY FROM DISK = @path");
            using (var command = new SqlCommand(builder.ToString(), cnx))
            {
                command.Parameters.AddWithValue("@path", path);
                using (var reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                        while (reader.Read())
                            ReadBackupFileRow(list, reader);
                }
            }

            return list;
        }

        /// <summary>
        /// Columns are found by name rather than by position within the wide FILELISTONLY result.
        /// </summary>
        private static void ReadBackupFileRow(List<BackupFileInfo> list, SqlDataReader reader)
        {
            var info = new BackupFileInfo
            {
                LogicalName = Convert.ToString(reader.GetValue(reader.GetOrdinal("LogicalName"))),
                PhysicalName = Convert.ToString(reader.GetValue(reader.GetOrdinal("PhysicalName")))
            };

            list.Add(info);
        }

        private static bool RestoreAsNew(SqlConnection cnx, string backupPath, string oldName, string newName,
                                        List<BackupFileInfo> files, out string errorMessage)
        {
            var builder = new StringBuilder();
            var values = new Dictionary<int, string>();
            var paramNbr = 0;

            AddRestoreSql(builder, oldName, newName, ref paramNbr, files, values);

            using (var command = new SqlCommand(builder.ToString(), cnx))
            {
                command.Parameters.AddWithValue("@dbName", oldName);
                command.Parameters.AddWithValue("@newName", newName);
                command.Parameters.AddWithValue("@path", backupPath);

                AddParameters(command, values);
                return SQLDebug.ExecuteNonQuery(command, out errorMessage);
            }
        }

        /// <summary>
        /// Sends the offline, rename and online batch from AddAlterLogicalNamesSql as one command;
        /// values stays empty because that batch carries names as escaped text.
        /// </summary>
        private static bool RenameLogicalFiles(SqlConnection cnx, string oldName, string newName, List<BackupFileInfo> files,
                                               out string errorMessage)
        {
            var builder = new StringBuilder();
            var values = new Dictionary<int, string>();

            AddAlterLogicalNamesSql(builder, oldName, newName, files);

            using (var command = new SqlCommand(builder.ToString(), cnx))
            {
                command.Parameters.AddWithValue("@newName", newName);

                AddParameters(command, values);
                return SQLDebug.ExecuteNonQuery(command, out errorMessage);
            }
        }

        /// <summary>
        /// Binds each numbered value under the same name that GetParamName gave it while the SQL
        /// was built.
        /// </summary>
        private static void AddParameters(SqlCommand cmd, Dictionary<int, string> values)
        {
            foreach (var kvp in values)
                cmd.Parameters.AddWithValue(GetParamName(kvp.Key), kvp.Value);
        }

        private static void AddRestoreSql(StringBuilder builder, string oldName, string newName, ref int paramNbr,
                                          List<BackupFileInfo> files, Dictionary<int, string> values)
        {
            builder.AppendLine("RESTORE DATABASE @newName FROM DISK = @path WITH");
            foreach (var info in files)
            {
                // paramNbr grows by two per file, so it is non-zero before every MOVE except the
                // first, which puts commas only between clauses.
                if (paramNbr > 0)
                    builder.AppendLine(",");

                builder.Append("MOVE ");
                AddParameter(builder, ref paramNbr, info.LogicalName, values);
                builder.Append(" TO ");

                // The MOVE target is the file's physical path with its last occurrence of oldName
                // replaced.
                var newLogicalName = ReplaceLastOccurrence(oldName, newName, info.PhysicalName);
                AddParameter(builder, ref paramNbr, newLogicalName, values);
            }

            builder.AppendLine();
        }

        /// <summary>
        /// Takes the new database offline, renames each logical file and brings it back online, all
        /// in one batch. Doubling ] and ' keeps each name inside its brackets or quotes. Example:
        /// logical file Sales_log on database Archive becomes MODIFY FILE (Name = 'Sales_log',
        /// NewName = 'Archive_log').
        /// </summary>
        private static void AddAlterLogicalNamesSql(StringBuilder builder, string oldName, string newName, List<BackupFileInfo> files)
        {
            builder.Append("ALTER DATABASE [");
            builder.Append(EscapeIdentifier(newName));
            builder.AppendLine("] SET OFFLINE");

            foreach (var info in files)
            {
                var newLogical = ReplaceLastOccurrence(oldName, newName, info.LogicalName);
                builder.Append("ALTER DATABASE [");
                builder.Append(EscapeIdentifier(newName));
                builder.Append("] MODIFY FILE (Name = '");
                builder.Append(EscapeLiteral(info.LogicalName));
                builder.Append("', NewName = '");
                builder.Append(EscapeLiteral(newLogical));
                builder.AppendLine("')");
            }

            builder.Append("ALTER DATABASE [");
            builder.Append(EscapeIdentifier(newName));
            builder.AppendLine("] SET ONLINE");
        }

        /// <summary>
        /// Doubling ] keeps a name such as a]b inside brackets as [a]]b]; null stays null, and
        /// StringBuilder.Append then adds nothing.
        /// </summary>
        private static string EscapeIdentifier(string name)
        {
            return name == null ? null : name.Replace("]", "]]");
        }

        /// <summary>
        /// Doubling ' keeps text such as it's inside a T-SQL string literal as 'it''s'.
        /// </summary>
        private static string EscapeLiteral(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }

        /// <summary>
        /// Swaps only the last match, so a folder that shares the database's name stays the same:
        /// "D:\Sales\Sales.mdf" with Sales renamed to Archive gives "D:\Sales\Archive.mdf". The
        /// search is case-sensitive and uses the current culture, and no match returns text
        /// unchanged.
        /// </summary>
        private static string ReplaceLastOccurrence(string oldName, string newName, string text)
        {
            var index = text.LastIndexOf(oldName);
            if (index == -1)
                return text;

            var before = text.Substring(0, index);
            var after = text.Substring(index + oldName.Length);
            return before + newName + after;
        }

        /// <summary>
        /// Increments first, so the counter always names the last parameter written; Dictionary.Add
        /// throws if a number is reused.
        /// </summary>
        private static void AddParameter(StringBuilder builder, ref int paramCounter, string paramValue, Dictionary<int, string> values)
        {
            paramCounter++;
            builder.Append(GetParamName(paramCounter));
            values.Add(paramCounter, paramValue);
        }

        private static string GetParamName(int number)
        {
            return "@param" + number.ToString(CultureInfo.InvariantCulture);
        }
    }
}
