/*
 * Sets a table's primary key from the given specs. The undo is the same command type carrying a
 * copy of the key the table holds when the undo is built, so building it before Execute lets the
 * rollback put the previous key back.
 */
using Velvizo.MemoryDB.Storage;
using Velvizo.Database.Structure;
using Velvizo.Database;

namespace Velvizo.MemoryDB.Commands
{
    sealed class SetPrimaryKeyCommand : IForwardCommand
    {
        public SetPrimaryKeyCommand(long tableId, IPrimaryKeySpecs specs)
        {
            TableId = tableId;
            Specs = specs;
        }

        public long TableId { get; set; }

        public IPrimaryKeySpecs Specs { get; }

        public void CommitExtraSteps(DataStorage storage)
        { }

        public void Execute(DataStorage storage)
        {
            storage.GetTable(TableId).SetPrimaryKey(Specs);
        }

        public ICommand GetRollbackCommand(DataStorage storage)
        {
            // The rollback carries a copy of the key the table has before this command runs.
            return new SetPrimaryKeyCommand(TableId, storage.GetTable(TableId).Specs.PrimaryKey.GetCopy());
        }
    }
}
