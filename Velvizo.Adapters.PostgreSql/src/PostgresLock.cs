/*
 * Holds a lock identified by a code string. Construction validates the code and runs a
 * builder-generated lock statement on its own freshly opened connection, then records in
 * LockAcquired whether the server granted the lock. Release runs the matching release statement on
 * another fresh connection, but only while the flag is set, and then clears it. NotifyLockReleased
 * clears the flag without contacting the server, and Dispose calls Release at most once.
 */
using System;
using System.Data;

using Npgsql;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using System.Runtime.CompilerServices;

namespace Velvizo.Adapters.PostgreSql
{
    internal sealed class PostgresLock : ILock, IDisposable
    {
        bool _lockAcquired;
        readonly PostgresConnection _db;
        string _lockCode;
        bool disposedValue;

        public bool LockAcquired
        {
            
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return _lockAcquired; }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private set { _lockAcquired = value; }
        }

        public string LockCode
        {
            
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return _lockCode; }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private set { _lockCode = value; }
        }

        /// <summary>
        /// Acquisition is tried immediately. An invalid code throws ArgumentException from here,
        /// while a refused lock does not throw and only leaves LockAcquired false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal PostgresLock(PostgresConnection db, string lockCode)
        {
            _db = db;
            LockCode = lockCode;
            TryAcquireLock();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void TryAcquireLock()
        {
            string message = null;
            // The validity rule belongs to StandardLocks, and its message becomes the exception
            // text.
            if (!StandardLocks.ValidLockCode(LockCode, out message))
            {
                throw new ArgumentException(message);
            }

            var builder = new CodeBuilder();
            builder.Clear();
            builder.Lock();
            // Uses a new connection built from _db's connection string rather than a shared one,
            // and disposes it when the block ends.
            using (var cnx = new NpgsqlConnection(_db.ConnectionString))
            using (var cmd = BuildLockCommand(cnx, builder))
            {
                cnx.Open();
                
                cmd.Parameters.AddWithValue("lockCode", LockCode);
                
                // Expects one row whose first column is a boolean. True sets the flag; false
                // leaves it unchanged, and it starts out false.
                using (var dr = cmd.ExecuteReader())
                {
                    dr.Read();
                    if (dr.GetBoolean(0))
                        LockAcquired = true;
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        NpgsqlCommand BuildLockCommand(NpgsqlConnection cnx, CodeBuilder builder)
        {
            return new NpgsqlCommand(builder.ToString(), cnx);
        }

        /// <summary>
        /// Does nothing while the flag is false, so repeated calls, or calls after
        /// NotifyLockReleased, send no statement.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Release()
        {
            if (LockAcquired)
            {
                var builder = new CodeBuilder();
                builder.Clear();
                builder.ReleaseLock();
                using (var cnx = new NpgsqlConnection(_db.ConnectionString))
                using (var cmd = BuildLockCommand(cnx, builder))
                {
                    cnx.Open();
                    
                    cmd.Parameters.AddWithValue("lockCode", LockCode);

                    PostgresDebug.ExecuteNonQuery(cmd);
                }
                // Cleared only after the release statement succeeds; if that statement throws, the
                // flag stays true and a later Release tries again.
                LockAcquired = false;
            }
        }

        /// <summary>
        /// Used when the lock is already known to be gone, so that a later Release or Dispose sends
        /// no release statement.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void NotifyLockReleased()
        {
            LockAcquired = false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void Dispose(bool disposing)
        {
            // disposedValue ensures Release runs at most once through Dispose; with disposing
            // false, nothing is released.
            if (!disposedValue)
            {
                if (disposing)
                {
                    Release();
                }
                disposedValue = true;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
