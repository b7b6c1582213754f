/*
 * Adds one record to a table. Its undo is a DeleteCommand for that same record object, built only
 * from the command's own fields and not from storage, so it does not matter whether the undo is
 * built before or after Execute.
 */
using Velvizo.MemoryDB.Storage;
using Velvizo.Database.Structure;
using Velvizo.Database;

namespace Velvizo.MemoryDB.Commands
{
    sealed class InsertCommand : IForwardCommand
    {
        public InsertCommand(long tableId, DataRecord record)
        {
            TableId = tableId;
            Record = record;
        }

        public long TableId { get; }

        public DataRecord Record { get; }

        public void Execute(DataStorage storage)
        {
            storage.GetTable(TableId).Insert(Record);
        }

        public ICommand GetRollbackCommand(DataStorage storage)
        {
            return new DeleteCommand(TableId, Record);
        }

        public void CommitExtraSteps(DataStorage storage)
        { }
    }
}
