using Velvizo.MemoryDB.Storage;
using Velvizo.Database.Structure;
using Velvizo.Database;

namespace Velvizo.MemoryDB.Commands
{
    /// <summary>
    /// Undoes DropTableCommand by restoring the saved specs together with the dropped table object.
    /// </summary>
    sealed class RollbackDropTable : ICommand
    {
        public RollbackDropTable(ITableSpecs specs, DataTable table)
        {
            Specs = specs;
            Table = table;
        }

        /// <summary>
        /// The specs object the dropped table holds, so the restored table and the database specs
        /// share one object again.
        /// </summary>
        public ITableSpecs Specs { get; }

        public DataTable Table { get; }

        public void Execute(DataStorage storage)
        {
            storage.RestoreTable(Specs, Table);
        }
    }
}
