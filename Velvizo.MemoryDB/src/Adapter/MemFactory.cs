/*
 * Gives callers outside the assembly a way to obtain a new MemAdapter, typed as IAdapter, on each
 * call.
 */
using Velvizo.Database.Interfaces;
using System.Runtime.CompilerServices;

namespace Velvizo.MemoryDB.Adapter
{
    public static class MemFactory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IAdapter CreateAdapter()
        {
            return new MemAdapter();
        }
    }
}
