/*
 * Builds a SqlServerAdapter for the given common node and returns it as an IAdapter.
 */
using Velvizo.Adapters.SqlServer;
using Velvizo.CommonUI;
using Velvizo.Database.Interfaces;
using System.Runtime.CompilerServices;

namespace Velvizo.Adapters.SqlServer
{

    public static class SQLServerFactory
    {

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IAdapter CreateAdapter(ICommonNode node)
        {

            return new SqlServerAdapter(node);

        }

    }

}
