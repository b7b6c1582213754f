/*
 * Manages Firebird databases kept as local files, with paths and connection strings for each name
 * taken from CodeBuilder. Creating a database makes the folder, creates an empty file without
 * overwriting, runs CodeBuilder's formatting script in one committed transaction, and then opens
 * it. Opening returns a FireConnection backed by a TablesInfo cached here per name. The cache is
 * filled on the first open by loading the structure over a short-lived connection, and it is
 * dropped by DropDatabase or SignalStructureChange. The connection pool for a name is cleared
 * before its file is deleted or moved, and only integrated mode is accepted.
 */
using FirebirdSql.Data.FirebirdClient;
using Velvizo.CommonUI;
using Velvizo.Database.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace Velvizo.Adapters.Firebird
{
    /// <summary>
    /// Implements data adaptation services based on Firebird
    /// </summary>
    internal sealed class FireAdapter : IAdapter, IAdapterSpecs
    {
        #region [MARK: Constants]

        /// <summary>
        /// Mapped for FireBird. It indicates a locked file for replace error (0x14000018)
        /// </summary>
        public const int ErrorLockedFile = 335544344;

        #endregion [MARK: Constants]

        private readonly ICommonNode node;
        /// <summary>
        /// Keyed by database name with the default case-sensitive comparer. Connections opened for
        /// the same name between a fill and a removal share one TablesInfo instance.
        /// </summary>
        private readonly Dictionary<string, TablesInfo> _tablesCache;
        /// <summary>
        /// Stored only for the Server property. The paths and connection strings built here come
        /// from CodeBuilder using the database name alone.
        /// </summary>
        private string server;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal FireAdapter(ICommonNode node)
        {
            _tablesCache = new Dictionary<string, TablesInfo>();
            this.node = node;
        }

        public ICommonNode Node
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return node; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetConnectionData(string server, bool integrated, string user, string pwd)
        {
            // Non-integrated mode is rejected before anything is stored, matching
            // SupportsUserPassword being false. The user and pwd arguments are never used.
            if (!integrated)
                throw new ArgumentException("Non integrated connections are not supported for this engine.");
            this.Server = server;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckDatabase(string name)
        {
            // Only tests whether the file exists; the database is not opened or validated.
            return File.Exists(CodeBuilder.GetDatabasePath(name));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IConnection CreateDatabase(string name, string collation)
        {
            // The order matters: the folder must exist before the file is created, and formatting
            // must finish before OpenDatabase loads and caches the structure, so the cached tables
            // include the formatted ones. The collation argument is not used.
            CreateFolderIfNeeded();
            CreateBlankDatabase(name);
            FormatBlankDatabase(name);
            return OpenDatabase(name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateFolderIfNeeded()
        {
            Directory.CreateDirectory(CodeBuilder.GetDatabaseFolder());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FormatBlankDatabase(string name)
        {
            using (FbConnection cnx = new FbConnection(CodeBuilder.GetConnectionString(name)))
            {
                cnx.Open();
                CodeBuilder code = new CodeBuilder();
                code.FormatBlankDatabase();
                // The script runs as a single command inside one transaction, which is committed
                // only if it succeeds. On an exception the transaction is disposed uncommitted,
                // and the file made by CreateBlankDatabase stays on disk.
                using (var transaction = cnx.BeginTransaction())
                {
                    using (FbCommand cmd = new FbCommand(code.ToString(), cnx, transaction))
                    {
                        FireDebug.ExecuteNonQuery(cmd);
                    }
                    transaction.Commit();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CreateBlankDatabase(string name)
        {
            // With overwrite false, an existing file at that path raises an error instead of being
            // replaced.
            FbConnection.CreateDatabase(CodeBuilder.GetConnectionString(name), overwrite: false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DropDatabase(string name)
        {
            string path = CodeBuilder.GetDatabasePath(name);
            // Pooled connections still attached to the file are released first so they do not hold
            // it during the delete. The cache entry is removed last, so a failed delete leaves it
            // cached.
            ClearPool(name);
            File.Delete(path);
            _tablesCache.Remove(name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ClearPool(string name)
        {
            // The connection object is never opened. It only identifies, by its connection string,
            // which pool to clear.
            using (FbConnection cnx = new FbConnection(CodeBuilder.GetConnectionString(name)))
            {
                FbConnection.ClearPool(cnx);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> GetInstalledInstances()
        {
            var result = new List<string>();
            // The list always holds exactly one element, an empty string.
            result.Add(string.Empty);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IConnection OpenDatabase(string name)
        {
            string connection = CodeBuilder.GetConnectionString(name);
            // The structure is fetched, or loaded and cached, before FireConnection opens its own
            // connection.
            TablesInfo tables = GetTablesInfo(name, connection);
            return new FireConnection(this, name, connection, tables);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private TablesInfo GetTablesInfo(string name, string connection)
        {
            TablesInfo tables;
            if (_tablesCache.TryGetValue(name, out tables))
                return tables;
            return CreateTablesInfo(name, connection);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private TablesInfo CreateTablesInfo(string name, string connection)
        {
            TablesInfo result = new TablesInfo(this, name);
            using (FbConnection cnx = new FbConnection(connection))
            {
                // A failed open surfaces as InvalidOperationException, with the message rewritten
                // by BuildErrorMessage. The entry is added only after LoadStructure succeeds, so a
                // failure leaves no cache entry.
                OpenConnection(Node, cnx, name);
                result.LoadStructure(cnx);
            }
            _tablesCache.Add(name, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OpenConnection(ICommonNode node, FbConnection cnx, string dbName)
        {
            try
            {
                cnx.Open();
            }
            catch (FbException ex)
            {
                // The path is computed only for the error text, so a locked-file message can name
                // that file's holders.
                string path = CodeBuilder.GetDatabasePath(dbName);
                throw new InvalidOperationException(BuildErrorMessage(node, ex.ErrorCode, ex.Message, path));
            }
        }

        /// <summary>Once that an error is recognized, it is retranslated to a comprehensive message</summary>
        /// <param name="errorCode">The error code</param>
        /// <param name="message">The original message</param>
        /// <param name="dbName">The path of the related database file</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildErrorMessage(ICommonNode node, int errorCode, string message, string dbName)
        {
            // For example, error code 335544344 yields the original message, a blank line, a
            // header line, a blank line, and one line per holder. Any other code returns the
            // message unchanged.
            if (errorCode == ErrorLockedFile)
                return BuildLockedFileErrorMessage(node, message, dbName);
            return message;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string BuildLockedFileErrorMessage(ICommonNode node, string message, string path)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(message);
            sb.AppendLine();
            sb.AppendLine("The current holders of the file are:");
            sb.AppendLine();
            // If no processes are reported, the text ends after the header and its blank line.
            foreach (var process in node.GetFileProcesses(path))
                sb.AppendLine(process);
            return sb.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RenameDatabase(string name, string newName)
        {
            string oldPath = CodeBuilder.GetDatabasePath(name);
            string newPath = CodeBuilder.GetDatabasePath(newName);
            // The pool for the old name is cleared first so pooled connections do not keep the
            // file open during the move. File.Move throws if a file already exists at the new
            // path.
            ClearPool(name);
            File.Move(oldPath, newPath);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SignalStructureChange(string databaseName)
        {
            // The next OpenDatabase for this name reloads the structure. Connections already open
            // keep the TablesInfo instance they were given.
            _tablesCache.Remove(databaseName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearConnectionPool(string dbName)
        {
            ClearPool(dbName);
        }

        /// <summary>
        /// These flags agree with SetConnectionData: integrated mode only, no user and password,
        /// and no remote host. Supports returns this object, which implements IAdapterSpecs itself.
        /// </summary>
        public bool SupportsIntegrated { [MethodImpl(MethodImplOptions.NoInlining)]  get { return true; } }
        public bool SupportsUserPassword { [MethodImpl(MethodImplOptions.NoInlining)]  get { return false; } }
        public IAdapterSpecs Supports { [MethodImpl(MethodImplOptions.NoInlining)]  get { return this; } }
        public bool SupportsRemoteHost { [MethodImpl(MethodImplOptions.NoInlining)]  get { return false; } }
        public string Name { [MethodImpl(MethodImplOptions.NoInlining)]  get { return "Firebird"; } }
        public bool CanModifyFieldInPrimaryKey { [MethodImpl(MethodImplOptions.NoInlining)]  get { return false; } }
        public bool SupportsDescendingPrimaryKey { [MethodImpl(MethodImplOptions.NoInlining)]  get { return false; } }
        public string Server
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return server; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { server = value; }
        }
        public bool CanShareConnection { [MethodImpl(MethodImplOptions.NoInlining)]  get { return false; } }
    }
}
