/*
 * Tracks the named server locks this connection holds and releases them together. TryLock builds a
 * PostgresLock and records it in _locks only when that lock reports it was acquired, replacing any
 * earlier entry for the same code. ReleaseAllPending copies every held lock into numbered
 * parameters, runs one batched release statement on the connection's current transaction, then
 * notifies each lock and drops it from the table. TryReadLock queries the holder of a given code,
 * and Dispose releases whatever is still held, once.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Runtime.CompilerServices;
using Npgsql;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Database.Structure;

namespace Velvizo.Adapters.PostgreSql;

internal sealed class PostgresLockTable : ILockTable
{

    readonly PostgresConnection _db;
	/// <summary>
	/// Keyed by the lock code passed to TryLock, and holds only locks that were acquired.
	/// </summary>
	readonly Dictionary<string, PostgresLock> _locks;

	bool disposedValue;

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal PostgresLockTable(PostgresConnection db)
	{
		_locks = [];
		_db = db;
	}

    #region ILockTable implementation
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ILock TryLock(string lockCode)
	{
		// Preparar la respuesta
		var lockCtl = new PostgresLock(_db, lockCode);

		// Registrar el bloqueo, en caso que haya sido aplicado
		if (lockCtl.LockAcquired)
			RegisterLock(lockCode, lockCtl);

		// Retornar el control
		return lockCtl;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
    void RegisterLock(string lockCode, PostgresLock serverLock)
	{
		// Si ya existe, hay algún error, la remplazo con la más reciente
		if (_locks.ContainsKey(lockCode))
			_ = _locks.Remove(lockCode);
        _locks.Add(lockCode, serverLock);
	}

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ReleaseAllPending()
	{
		// Nothing is sent to the server when no lock is held.
		if (_locks.Count > 0)
			RunReleaseLocks();
	}

    /// <summary>
    /// If the release statement throws, NotifyLocksReleased never runs, so every lock stays
    /// registered and a later call tries to release them all again.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void RunReleaseLocks()
    {
        // Preparar el texto SQL
        InitializeLockRelease(out var builder, out var parameters);

        // Ejecutar
        ExecuteLockRelease(builder, parameters);

        // Procesar los resultados
        NotifyLocksReleased(parameters);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void InitializeLockRelease(out CodeBuilder builder, out Dictionary<string, PostgresLock> parameters)
    {
        builder = new CodeBuilder();
        var index = 0;
        parameters = [];

        // Parameters are numbered from 1, so two held locks give @p1 and @p2, each bound to its
        // own release statement in the same batch.
        foreach (var l in _locks.Values)
        {
            index++;
            var name = "@p" + index.ToString(CultureInfo.InvariantCulture);
            builder.ReleaseLock(name);
            parameters.Add(name, l);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void ExecuteLockRelease(CodeBuilder builder, Dictionary<string, PostgresLock> parameters)
    {
        using var cmd = new NpgsqlCommand(
            builder.ToString(),
            _db.GetConnection(), _db.GetSQLTransaction()
        );

        foreach (var p in parameters)
            _ = cmd.Parameters.AddWithValue(p.Key, p.Value.LockCode);

        PostgresDebug.ExecuteNonQuery(cmd);
    }

    /// <summary>
    /// Walks the parameter snapshot rather than _locks itself, so removing entries does not change
    /// the collection being enumerated.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void NotifyLocksReleased(Dictionary<string, PostgresLock> parameters)
    {
        foreach (var p in parameters)
        {
            p.Value.NotifyLockReleased();
            _ = _locks.Remove(p.Value.LockCode);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryReadLock(string lockCode, out LockDetails? details)
	{
		using var cmd = CreateReadLockCommand();
		_ = cmd.Parameters.AddWithValue("@LOCK_CODE", lockCode);
		using var reader = cmd.ExecuteReader();
		return ReadLock(reader, out details);
	}

    [MethodImpl(MethodImplOptions.NoInlining)]
    NpgsqlCommand CreateReadLockCommand()
	{
		var builder = new CodeBuilder();
		builder.GetLockDetails();
		// Iniciar la query con los parámetros de búsqueda y el recurso
		return new NpgsqlCommand(builder.ToString(), _db.GetConnection(), _db.GetSQLTransaction());
	}

    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool ReadLock(NpgsqlDataReader reader, out LockDetails? details)
	{
		// Only the first row is read: column 0 becomes User and column 1 becomes Host, with
		// database NULL mapped to null through ReadString.
		if (reader.HasRows)
		{
			_ = reader.Read();
			details = new LockDetails
			{
				User = ReadString(reader, 0),
				Host = ReadString(reader, 1)
			};
			return true;
		}

		details = null;
		return false;
	}

    [MethodImpl(MethodImplOptions.NoInlining)]
    static string? ReadString(NpgsqlDataReader reader, int column)
	{
		if (reader.IsDBNull(column))
			return null;

		return reader.GetString(column);
	}

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Dispose(bool disposing)
	{
		// The flag makes repeated Dispose calls release the locks only the first time.
		if (!disposedValue)
		{
			if (disposing)
				ReleaseAllPending();

			disposedValue = true;
		}
	}

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Dispose()
	{
		// No cambie este código. Coloque el código de limpieza en el método "Dispose(bool disposing)".
		Dispose(disposing: true);
	}
	#endregion

}
