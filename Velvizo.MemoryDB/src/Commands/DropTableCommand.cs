/*
 * Removes a table from storage, and builds an undo that hands that same table object and its specs
 * to RestoreTable; the undo reads the live table, so it must be built before Execute drops it.
 */
using Velvizo.MemoryDB.Storage;
using Velvizo.Database.Structure;
using Velvizo.Database;

namespace Velvizo.MemoryDB.Commands
{
    sealed class DropTableCommand : IForwardCommand
    {
        public DropTableCommand(long tableId)
        {
            TableId = tableId;
        }

        public long TableId { get; }

        public void CommitExtraSteps(DataStorage storage)
        { }

        public void Execute(DataStorage storage)
        {
            storage.DropTable(TableId);
        }

        public ICommand GetRollbackCommand(DataStorage storage)
        {
            // An unknown table id throws ParentNotFound here instead of reaching GetTable.
            if (!storage.TablesPreview.ContainsKey(TableId))
            {
                throw new MemoryDbException(Operations.ParentNotFound);
            }

            var table = storage.GetTable(TableId);

            return new RollbackDropTable(table.Specs, table);
        }
    }
}
