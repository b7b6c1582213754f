/*
 * Holds reference-counted locks on the solution's lock table, keyed by string, on one connection
 * opened when the object is created and kept open until Dispose. TryLock takes a real lock only
 * for a key not yet held and otherwise raises that key's counter. Release lowers the counter and
 * frees the lock once it is already zero. Dispose frees every held lock, then closes the
 * connection.
 */
using Velvizo.Database.Interfaces;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.ModelerEngine.Solution
{
   sealed class ServiceLock : IDisposable
   {
      public ILock Lock { get; set; }
      /// <summary>
      /// Counts the extra holders beyond the first: it is 0 after the first TryLock for a key.
      /// </summary>
      public int Counter { get; set; }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public ServiceLock(ILock objectLock)
      {
         this.Lock = objectLock;
         this.Counter = 0;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void Dispose()
      {
         // Setting Lock to null makes a second Dispose do nothing.
         if (Lock != null)
         {
            Lock.Dispose();
            Lock = null;
         }
      }
   }

   sealed class ServiceLocks : IDisposable
   {
      readonly Velvizo.ModelerEngine.Front.Service _service;
      Dictionary<string, ServiceLock> _locks;
      readonly object _locking;
      IConnection _cnx;//Keeps the connection with the solution open and locked while locks are active

      [MethodImpl(MethodImplOptions.NoInlining)]
      public ServiceLocks(Velvizo.ModelerEngine.Front.Service service)
      {
         _locks = new Dictionary<string, ServiceLock>();
         _locking = new object();
         _service = service;
         // Opened here so the locks can stay on this connection for the object's whole lifetime.
         _cnx = service.OpenSolution();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void Dispose()
      {
         if (_locks != null)
         {
            foreach (ServiceLock slock in _locks.Values)
               slock.Dispose();
            _locks = null;
         }


         if (_cnx != null)
         {
            _cnx.Dispose();
            _cnx = null;
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public LockAccess TryLock(string key)
      {
         lock (_locking)
         {
            ServiceLock slock;
            // Example: two TryLock calls on "M:5" leave Counter at 1. The first Release drops it
            // to 0, and the second disposes the lock and removes the key.
            if (_locks.TryGetValue(key, out slock))
            {
               slock.Counter++;
               return new LockAccess(this, key, true, "");
            }
            else
               return CreateLockEntry(key);
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      LockAccess CreateLockEntry(string key)
      {
         // A failed attempt adds no entry, so a later TryLock for the same key tries the lock
         // table again.
         ILock objectLock = _cnx.LockTable.TryLock(key);
         if (objectLock.LockAcquired)
         {
            _locks.Add(key, new ServiceLock(objectLock));
            return new LockAccess(this, key, true, "");
         }
         else
            return new LockAccess(this, key, false, GetErrorMessage(key));
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      string GetErrorMessage(string key)
      {
         Velvizo.Database.Operation.LockDetails details = default(Velvizo.Database.Operation.LockDetails);
         // Details are read on a separate, short-lived connection. The message names the holding
         // user and host when lock details are found, and is generic otherwise.
         using (IConnection cnx = _service.OpenSolution())
         {
            if (cnx.LockTable.TryReadLock(key, out details))
               return string.Format(
                  Messages.LockedDevObjectError,
                  details.User, details.Host);
            else
               return Messages.DevObjectLockedError;
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void Release(string key)
      {
         lock (_locking)
         {
            // An unknown key makes the dictionary indexer throw KeyNotFoundException.
            ServiceLock slock = _locks[key];
            if (slock.Counter > 0)
               slock.Counter--;
            else
            {
               slock.Dispose();
               _locks.Remove(key);
            }
         }
      }
   }
}
