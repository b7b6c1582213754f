/*
 * Renames a table. The undo is a RenameTableCommand holding the name in the table's specs when the
 * undo is built, so it must be built before Execute to capture the old name.
 */
using Velvizo.MemoryDB.Storage;
using Velvizo.Database.Structure;
using Velvizo.Database;

namespace Velvizo.MemoryDB.Commands
{
    sealed class RenameTableCommand : IForwardCommand
    {
        public RenameTableCommand(long tableId, string newName)
        {
            TableId = tableId;
            NewName = newName;
        }

        public long TableId { get; }

        public string NewName { get; }

        public void Execute(DataStorage storage)
        {
            storage.RenameTable(TableId, NewName);
        }

        public void CommitExtraSteps(DataStorage storage)
        { }

        public ICommand GetRollbackCommand(DataStorage storage)
        {
            // TablesPreview is checked for the table before GetTable is called, and an unknown id
            // throws ParentNotFound.
            if (!storage.TablesPreview.ContainsKey(TableId))
            {
                throw new MemoryDbException(Operations.ParentNotFound);
            }

            var table = storage.GetTable(TableId);

            return new RenameTableCommand(TableId, table.Specs.Name);
        }
    }
}
