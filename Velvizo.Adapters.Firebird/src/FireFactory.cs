/*
 * Provides one public entry point that builds a Firebird adapter for a node and returns it as
 * IAdapter.
 */
using System.Runtime.CompilerServices;
using Velvizo.CommonUI;
using Velvizo.Database.Interfaces;

namespace Velvizo.Adapters.Firebird
{
    public static class FireFactory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IAdapter CreateAdapter(ICommonNode node) => new FireAdapter(node);
    }
}
