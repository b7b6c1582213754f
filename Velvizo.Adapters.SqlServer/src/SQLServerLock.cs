/*
 * Holds a named lock on a SQL Server database, using statements built by CodeBuilder and run on
 * the connection's current SQL transaction. The constructor tries to acquire the lock immediately.
 * Release sends the release statement only while LockAcquired is true, and Dispose calls Release
 * once. NotifyLockReleased clears the flag without contacting the server, so a later Release or
 * Dispose sends nothing.
 */
using Velvizo.Database.Interfaces;
using System;
using System.Runtime.CompilerServices;

namespace Velvizo.Adapters.SqlServer
{

    internal sealed class SQLServerLock : ILock, IDisposable
    {

        private bool _lockAcquired = false;

        public bool LockAcquired
        {

            [MethodImpl(MethodImplOptions.NoInlining)] get { return _lockAcquired; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { _lockAcquired = value; }

        }

        private readonly SQLServerConnection _db;

        private string _lockCode;

        public string LockCode
        {

            [MethodImpl(MethodImplOptions.NoInlining)] get { return _lockCode; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { _lockCode = value; }

        }

        #region Private members

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal SQLServerLock(SQLServerConnection db, string lockCode)
        {

            _db = db;
            LockCode = lockCode;

            // A refused lock does not throw; it only leaves LockAcquired false, so callers must
            // check that flag.
            TryAcquireLock();

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TryAcquireLock()
        {

            var builder = new CodeBuilder();

            builder.Clear();
            builder.Lock(_db.Name, LockCode, true);

            using (var command = GetSQLServerTransaction(builder))
            {

                using (var rdr = command.ExecuteReader())
                {

                    // Only the first row is read. A first-column value of 0 or 1 counts as
                    // acquired, and -1 leaves the flag false.
                    rdr.Read();

                    if (rdr.GetInt32(0) >= 0)
                    {

                        LockAcquired = true;

                    }

                }

            }

        }

        /// <summary>
        /// Returns a command, not a transaction: the built SQL text bound to the connection and its
        /// current SQL transaction.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private System.Data.SqlClient.SqlCommand GetSQLServerTransaction(CodeBuilder builder)
        {

            return new System.Data.SqlClient.SqlCommand(builder.ToString(), _db.GetConnection(), _db.GetSQLTransaction());

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {

            if (LockAcquired)
            {

                var builder = new CodeBuilder();

                builder.Clear();
                builder.ReleaseLock(_db.Name, LockCode, true);

                using (var command = GetSQLServerTransaction(builder))
                {

                    SQLDebug.ExecuteNonQuery(command);

                }

                // Cleared only after the release command has run, so if execution throws, the flag
                // stays true.
                LockAcquired = false;

            }

        }

        /// <summary>
        /// Lets the holder mark the lock as gone when it ended outside this object, so Release will
        /// not send a release statement.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void NotifyLockReleased()
        {

            LockAcquired = false;

        }

        #region IDisposable Support

        /// <summary>
        /// Makes repeated Dispose calls run Release only once.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Dispose(bool disposing)
        {

            if (!disposedValue)
            {

                if (disposing)
                {

                    Release();

                }

                disposedValue = true;

            }

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {

            Dispose(true);

        }

        #endregion

        #endregion

    }

}
