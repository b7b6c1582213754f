using System;
using System.Runtime.CompilerServices;
using Velvizo.Database.Interfaces;

namespace Velvizo.Database.Operation
{
    /// <summary>
    /// Standard implementation of `ILock`.
    /// </summary>
    public sealed class StandardLock : ILock, IDisposable
    {
        #region Private and Internal properties
        /// <summary>
        /// The code identifies this lock to the parent when it is released.
        /// </summary>
        readonly String _code;
        readonly StandardLocks _parent;

        #endregion
        #region Public properties

        /// <summary>
        /// Get :- The simple name of the user that requested the lock.
        /// Set :- Sets the simple name of the user that requested the lock.
        /// </summary>
        public String User { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// Get :- The host name where the process that requested the lock is running.
        /// Set :- Sets the host name where the process that requested the lock is running.
        /// </summary>
        public String Host { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// Get :- Indicates that the lock was indeed acquired.
        /// </summary>
        public Boolean LockAcquired { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }
        #endregion
        #region Constructor

        /// <summary>
        /// Creates a new instance of the `StandardLock` class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal StandardLock(StandardLocks parent, String code, Boolean acquired)
        {
            _parent = parent;
            _code = code;
            LockAcquired = acquired;
        }
        #endregion
        #region Public methods

        /// <summary>
        /// Release the lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // LockAcquired is cleared before Release runs, so a second Dispose does not release
            // the lock again.
            if (LockAcquired)
            {
                LockAcquired = false;
                Release();
            }
        }

        /// <summary>
        /// Releases the lock, independently if this instance owns the lock or not.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            // This always asks the parent to release the code, whether or not this instance
            // acquired it, and LockAcquired is left unchanged.
            _parent.Release(_code);
        }
        #endregion
    }
}
