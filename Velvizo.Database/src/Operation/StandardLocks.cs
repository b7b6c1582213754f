/*
 * Keeps a process-wide table of named locks that every instance shares, guarded by one static
 * monitor. Each instance acts for one connection: TryLock either creates an entry owned by that
 * connection or raises its count, and returns a StandardLock that reports whether the lock was
 * won. Release lowers the count and drops the entry at zero, and Dispose drains every entry this
 * connection owns.
 */
using System;
using System.Collections.Generic;

using Velvizo.Database.Interfaces;

namespace Velvizo.Database.Operation
	{
	public sealed class StandardLocks : ILockTable, IDisposable
		{
		/// <summary>
		/// The locks are retained in a global dictionary.
		/// </summary>
		static readonly Dictionary<string, LockEntry> _locks;

		static readonly object _myLock;

		private readonly IConnection _parent;

		static StandardLocks()
			{
			_locks = new Dictionary<string, LockEntry>();
			_myLock = new object();
			}

		public StandardLocks( IConnection parent )
			{
			_parent = parent;
			}

		/// <summary>
		/// Disposing the lock table releases the entries held by this connection.
		/// </summary>
		public void Dispose()
			{
			lock( _myLock )
				{
				List<string> enqueued = new List<string>();

				foreach( var entry in _locks )
					{
					var lockEntry = entry.Value;

					if( EntryBelongsThisInstance( lockEntry ) )
						enqueued.Add( entry.Key );
					}

				// Release lowers the count by one per call, so each key is released repeatedly
				// until its entry is gone; re-entering _myLock inside Release works because
				// Monitor locks are reentrant.
				foreach( var key in enqueued )
					while( _locks.ContainsKey( key ) )
						Release( key );
				}
			}

		public ILock TryLock( string lockCode )
			{
			string error;

			if( !ValidLockCode( lockCode, out error ) )
				throw new ArgumentException( error );

			lock( _myLock )
				return TryLockInternal( lockCode );
			}

		public static bool ValidLockCode( string code, out string error )
			{
			if( !string.IsNullOrEmpty( code ) && code.IndexOf( '\'' ) == -1 )
				{
				error = null;
				return true;
				}
			else
				{
				error = "Lock code mustn't be null, empty or contain a single quote.";
				return false;
				}
			}

		private ILock TryLockInternal( string lockCode )
			{
			// Force a lock entry.
			LockEntry lockEntry;
			if( _locks.TryGetValue( lockCode, out lockEntry ) )
				{
				// A second TryLock by the same connection is reentrant: the count rises, so the
				// entry needs as many releases before it is removed.
				if( EntryBelongsThisInstance( lockEntry ) )
					{
					lockEntry.Increase();
					return new StandardLock( this, lockCode, true );
					}

				// The code is held by another connection, so the result reports failure and the
				// table is left as it was.
				return new StandardLock( this, lockCode, false );
				}

			lockEntry = new LockEntry { Connection = _parent, Host = Environment.MachineName, User = Environment.UserName };
			lockEntry.Increase();
			_locks.Add( lockCode, lockEntry );

			return new StandardLock( this, lockCode, true );
			}

		private bool EntryBelongsThisInstance( LockEntry entry )
			{
			// Casting to object forces reference equality and ignores any overloaded ==.
			return (object)entry.Connection == (object)_parent;
			}

		public bool TryReadLock( string code, out LockDetails details )
			{
			lock( _myLock )
				return TryReadLockInternal( code, out details );
			}

		private bool TryReadLockInternal( string code, out LockDetails details )
			{
			LockEntry entry;
			if( _locks.TryGetValue( code, out entry ) )
				{
				details = new LockDetails
					{
					User = entry.User,
					Host = entry.Host
					};

				return true;
				}

			details = null;
			return false;
			}

		internal void Release( string code )
			{
			lock( _myLock )
				{
				LockEntry entry;
				if( _locks.TryGetValue( code, out entry ) )
					{
					entry.Decrease();

					if( entry.Counter <= 0 )
						_locks.Remove( code );
					}
				}
			}
		}
	}
