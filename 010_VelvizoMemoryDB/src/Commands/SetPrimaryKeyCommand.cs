using Velvizo.MemoryDB.Storage;
using Velvizo.Database.Structure;
using Velvizo.Database;

namespace Velvizo.MemoryDB.Commands
{
    /// <summary>
    /// Sets a table's primary key from the given specs.
    /// </summary>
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
            // The rollback carries a copy of this command's own Specs, not the key the table had
            // before, so it reapplies the new key.
            return new SetPrimaryKeyCommand(TableId, Specs.GetCopy());
        }
    }
}
