/*
 * Holds one package's compiled modules, image libraries and styles, plus a two-way register of its
 * table names and ids. Tables are added with RegisterTable and then looked up by name for the id,
 * or checked for by name or by id. Run starts a module by name and awaits that module's main
 * procedure.
 */
using Velvizo.Execution.Compiling.Compilers.Common;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Running;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Blocks
{
    [Serializable]
    public sealed class CompiledPackage
    {
        public long Id { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public IndexedList<CompiledModule> Modules { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public IndexedList<CompiledImageLib> ImageLibs { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public IndexedList<CompiledStyle> Styles { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Maps table name to id, kept in step with _tableIds by RegisterTable so that each name
        /// has one id and each id one name.
        /// </summary>
        private readonly Dictionary<string, long> _tables;

        private readonly Dictionary<long, string> _tableIds;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CompiledPackage(long packageId)
        {
            Modules = new IndexedList<CompiledModule>();
            ImageLibs = new IndexedList<CompiledImageLib>();
            Styles = new IndexedList<CompiledStyle>();
            _tables = new Dictionary<string, long>();
            _tableIds = new Dictionary<long, string>();
            Id = packageId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RegisterTable(string name, long id)
        {
            // Dictionary.Add throws ArgumentException on a repeated key, so registering a name or
            // an id twice fails. The name map is written first, so a repeated id throws after its
            // name has already been stored.
            this._tables.Add(name, id);
            this._tableIds.Add(id, name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetTableId(string name, out long tableId)
        {
            return this._tables.TryGetValue(name, out tableId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ContainsTable(string name)
        {
            return _tables.ContainsKey(name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ContainsTable(long tableId)
        {
            return _tableIds.ContainsKey(tableId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task Run(IExecutionContext context, string moduleName)
        {
            // The module is picked by name from Modules and its main procedure runs with the
            // caller's execution context. This task completes when that procedure does.
            await this.Modules.GetFromName(moduleName).RunMainProcedure(context);
        }
    }
}
