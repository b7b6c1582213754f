/*
 * Records the connection, user and host holding a lock, plus a counter of how many locks share
 * this entry; Increase and Decrease change that counter while holding a private monitor so
 * concurrent calls do not lose updates.
 */
using System;
using System.Runtime.CompilerServices;
using Velvizo.Database.Interfaces;

namespace Velvizo.Database.Operation
{
    sealed class LockEntry
    {
        /// <summary>
        /// Connection that acquired the lock.
        /// </summary>
        public IConnection Connection { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// A counter that points to the number of locks that use this lock entry.
        /// </summary>
        public int Counter { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }
        public string User { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }
        public string Host { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// Private monitor, so only this class can lock on it when changing Counter.
        /// </summary>
        private readonly Object _mylock;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Increase()
        {
            lock (_mylock)
            {
                // Counter++ reads and writes separately; without the lock, two threads could both
                // read 1, and the counter would end at 2 instead of 3.
                Counter++;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Decrease()
        {
            lock (_mylock)
            {
                Counter--;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LockEntry()
        {
            _mylock = new Object();
        }
    }
}
