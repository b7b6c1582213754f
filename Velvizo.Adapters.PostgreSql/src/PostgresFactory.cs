/*
 * Creates a PostgresAdapter for the given common node and returns it as IAdapter.
 */
using Velvizo.CommonUI;
using Velvizo.Database.Interfaces;
using System.Runtime.CompilerServices;

namespace Velvizo.Adapters.PostgreSql
{
    public static class PostgresFactory
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IAdapter CreateAdapter(ICommonNode node)
        {
            return new PostgresAdapter(node);
        }
    }
}
