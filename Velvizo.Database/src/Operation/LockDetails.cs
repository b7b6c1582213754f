using System;
using System.Runtime.CompilerServices;

namespace Velvizo.Database.Operation
{
    /// <summary>
    /// Describes the activity of a logged user that has a database lock active.
    /// </summary>
    public sealed class LockDetails
    {
        #region Public properties

        /// <summary>
        /// Get :- The name of the user.
        /// Set :- Sets the name of the user.
        /// </summary>
        public string User { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// Get :- Which host the lock process is running on.
        /// Set :- Sets which host the lock process is running on.
        /// </summary>
        public String Host { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }
        #endregion
        /// <summary>
        /// Returns a new LockDetails with the same User and Host; the two strings are shared, not
        /// duplicated.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LockDetails Clone()
        {
            return new LockDetails
                    {
                        User = User,
                        Host = Host,
                    };
        }
    }
}
