/*
 * Top of the compiled tree: a named list of packages plus one table register, keyed by table id,
 * for the whole system. Run resolves the package by name; that package then resolves the module by
 * name and awaits its main procedure. Tables are added with RegisterTable and fetched with either
 * TryGetCompiledTable, which reports a miss through its return value, or GetTable.
 */
using Velvizo.Execution.Compiling.Compilers.Common;
using Velvizo.Execution.Compiling.Deployment.Database;
using Velvizo.Execution.Running;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Blocks
{
    [Serializable]
    public sealed class CompiledSystem
    {
        public IndexedList<CompiledPackage> Packages { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public Dictionary<long, CompiledTable> _tables;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RegisterTable(CompiledTable table)
        {
            // Keyed by table.Id, so a second table with the same id makes Dictionary.Add throw
            // ArgumentException.
            _tables.Add(table.Id, table);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetCompiledTable(long tableId, out CompiledTable table)
        {
            return this._tables.TryGetValue(tableId, out table);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CompiledTable GetTable(long tableId)
        {
            // A missing id throws KeyNotFoundException; use TryGetCompiledTable when the table may
            // be absent.
            return _tables[tableId];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task Run(IExecutionContext context, string packageName, string moduleName)
        {
            await this.Packages.GetFromName(packageName).Run(context, moduleName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CompiledSystem()
        {
            Packages = new IndexedList<CompiledPackage>();
            _tables = new Dictionary<long, CompiledTable>();
        }
    }
}
