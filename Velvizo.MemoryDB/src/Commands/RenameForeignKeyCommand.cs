/*
 * Renames one foreign key of a table. The undo is the same command type carrying the key's current
 * name. If it is built before Execute, renaming "a" to "b" gives an undo that renames the key back
 * to "a".
 */
using Velvizo.MemoryDB.Storage;
using Velvizo.Database.Structure;
using Velvizo.Database;

namespace Velvizo.MemoryDB.Commands
{
    sealed class RenameForeignKeyCommand : IForwardCommand
    {
        public RenameForeignKeyCommand(long tableId, int fkId, string newName)
        {
            TableId = tableId;
            ForeignKeyId = fkId;
            NewName = newName;
        }

        public long TableId { get; }

        public int ForeignKeyId { get; }

        public string NewName { get; }

        public void Execute(DataStorage storage)
        {
            storage.GetTable(TableId).RenameForeignKey(ForeignKeyId, NewName);
        }

        public void CommitExtraSteps(DataStorage storage)
        { }

        public ICommand GetRollbackCommand(DataStorage storage)
        {
            var table = storage.GetTable(TableId);
            // Foreign keys are addressed by their int id within the table, which is the same id
            // Execute passes to RenameForeignKey.
            var oldName = table.Specs.ForeignKeys[ForeignKeyId].Name;

            return new RenameForeignKeyCommand(TableId, ForeignKeyId, oldName);
        }
    }
}
