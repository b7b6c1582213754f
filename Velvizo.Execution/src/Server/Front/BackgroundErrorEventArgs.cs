/*
 * Event data carrying an exception together with a list of strings for its stack dump; both
 * properties are settable and start out null.
 */
namespace Velvizo.Execution.Server.Front
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public sealed class BackgroundErrorEventArgs : EventArgs
    {
        public Exception BackgroundException { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public List<string> StackDump { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
