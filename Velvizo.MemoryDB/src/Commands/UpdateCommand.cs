/*
 * Applies a partial update to one record of a table. The undo updates that same record again,
 * passing a copy of the whole record as the partial update. The copy is taken when the undo is
 * built, so the earlier values of all its fields go back through Update.
 */
using Velvizo.MemoryDB.Storage;
using Velvizo.Database.Structure;
using Velvizo.Database;

namespace Velvizo.MemoryDB.Commands
{
    sealed class UpdateCommand : IForwardCommand
    {
        public UpdateCommand(long tableId, DataRecord record, DataRecord partialUpdate)
        {
            TableId = tableId;
            Record = record;
            PartialUpdate = partialUpdate;
        }

        public long TableId { get; }

        public DataRecord Record { get; }

        public DataRecord PartialUpdate { get; }

        public void Execute(DataStorage storage)
        {
            var table = storage.GetTable(TableId);
            table.Update(Record, PartialUpdate);
        }

        public ICommand GetRollbackCommand(DataStorage storage)
        {
            return new UpdateCommand(TableId, Record, Record.GetCopy());
        }

        public void CommitExtraSteps(DataStorage storage)
        { }
    }
}
