/*
 * Tracks named locks taken through a SQL Server connection and releases them together. TryLock
 * builds a SQLServerLock, keeps it in a dictionary keyed by lock code only if it was acquired, and
 * returns it either way. ReleaseAllPending builds one batched command for the held locks, runs it
 * in the connection's current transaction, then notifies each released lock and removes it from
 * the dictionary. Dispose runs that release once. TryReadLock asks the server who holds a given
 * lock name.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Velvizo.Adapters.SqlServer
{
  internal sealed class SQLServerLockTable : ILockTable, IDisposable
  {
    readonly SQLServerConnection _db;
    readonly Dictionary<string, SQLServerLock> _locks;

    bool disposedValue;

    internal SQLServerLockTable(SQLServerConnection db)
    {
      _locks = new Dictionary<string, SQLServerLock>();
      _db = db;
    }

    public ILock TryLock(string lockCode)
    {
      SQLServerLock serverLock = new SQLServerLock(_db, lockCode);
      if (serverLock.LockAcquired)
      {
        RegisterLock(lockCode, serverLock);
      }
      return serverLock;
    }

    void RegisterLock(string lockCode, SQLServerLock serverLock)
    {
      // A second successful TryLock for the same code replaces the earlier entry, so only the
      // newest instance is released by ReleaseAllPending.
      if (_locks.ContainsKey(lockCode))
      {
        _locks.Remove(lockCode);
      }
      _locks.Add(lockCode, serverLock);
    }

    public void ReleaseAllPending()
    {
      BuildReleaseCommand(out bool firstLock, out CodeBuilder builder, out HashSet<SQLServerLock> released);
      ExecuteRelease(firstLock, builder);
      NotifyReleased(released);
    }

    void BuildReleaseCommand(out bool firstLock,
                             out CodeBuilder builder,
                             out HashSet<SQLServerLock> released)
    {
      firstLock = true;
      builder = new CodeBuilder();
      released = new HashSet<SQLServerLock>();
      foreach (SQLServerLock access in _locks.Values)
      {
        // AddReleaseLock sets firstLock to false after the first acquired lock, so firstLock still
        // being true after the loop means the batch is empty.
        AddReleaseLock(ref firstLock, builder, released, access);
      }
    }

    void ExecuteRelease(bool firstLock, CodeBuilder builder)
    {
      // With nothing to release, no round trip is made and the dictionary is left untouched.
      if (!firstLock)
      {
        using (SqlCommand cmd = new SqlCommand(builder.ToString(),
                                               _db.GetConnection(),
                                               _db.GetSQLTransaction()))
        {
          SQLDebug.ExecuteNonQuery(cmd);
          _locks.Clear();
        }
      }
    }

    void NotifyReleased(HashSet<SQLServerLock> released)
    {
      // Notification happens only after the batch has executed; if ExecuteNonQuery throws, no lock
      // is notified.
      foreach (SQLServerLock access in released)
      {
        access.NotifyLockReleased();
        _locks.Remove(access.LockCode);
      }
    }

    void AddReleaseLock(ref bool firstLock,
                        CodeBuilder builder,
                        HashSet<SQLServerLock> released,
                        SQLServerLock access)
    {
      if (access.LockAcquired)
      {
        string lockCode = access.LockCode;
        // The builder is told whether this is the first statement of the batch.
        builder.ReleaseLock(_db.Name, lockCode, firstLock);
        released.Add(access);
        firstLock = false;
      }
    }

    public bool TryReadLock(string lockCode, out LockDetails details)
    {
      using (SqlCommand cmd = CreateReadLockCommand())
      {
        cmd.Parameters.AddWithValue("@ApplicationLockName", lockCode);
        using (SqlDataReader reader = cmd.ExecuteReader())
          return ReadLock(reader, out details);
      }
    }

    SqlCommand CreateReadLockCommand()
    {
      CodeBuilder builder = new CodeBuilder();
      builder.GetLockDetails();
      return new SqlCommand(builder.ToString(),
                            _db.GetConnection(),
                            _db.GetSQLTransaction());
    }

    static bool ReadLock(SqlDataReader reader, out LockDetails details)
    {
      // Only the first row is read: column 0 becomes User and column 1 Host; no rows gives null
      // details and false.
      if (reader.HasRows)
      {
        reader.Read();
        details = new LockDetails {
          User = reader.GetString(0),
          Host = reader.GetString(1)
        };
        return true;
      }
      else
      {
        details = null;
        return false;
      }
    }

    void Dispose(bool disposing)
    {
      // The flag makes a second Dispose call a no-op, so locks are not released twice.
      if (!disposedValue)
      {
        if (disposing)
        {
          ReleaseAllPending();
        }
        disposedValue = true;
      }
    }

    public void Dispose()
    {
      Dispose(true);
    }
  }
}
