/*
 * Renames one index of a table. The undo is a RenameIndexCommand that restores the index name read
 * from the table's specs when the undo is built, so it has to be built before Execute or it would
 * record the new name.
 */
using Velvizo.MemoryDB.Storage;
using Velvizo.Database.Structure;
using Velvizo.Database;

namespace Velvizo.MemoryDB.Commands
{
    sealed class RenameIndexCommand : IForwardCommand
    {
        public RenameIndexCommand(long tableId, int indexId, string newName)
        {
            TableId = tableId;
            IndexId = indexId;
            NewName = newName;
        }

        public long TableId { get; }

        public int IndexId { get; }

        public string NewName { get; }

        public void Execute(DataStorage storage)
        {
            storage.GetTable(TableId).RenameIndex(IndexId, NewName);
        }

        public void CommitExtraSteps(DataStorage storage)
        { }

        public ICommand GetRollbackCommand(DataStorage storage)
        {
            var table = storage.GetTable(TableId);
            // If the table has no index with this id, RecordNotFound is thrown.
            if (!table.Specs.Indexes.TryGetValue(IndexId, out var index))
            {
                throw new MemoryDbException(Operations.RecordNotFound);
            }

            var oldName = index.Name;

            return new RenameIndexCommand(TableId, IndexId, oldName);
        }
    }
}
