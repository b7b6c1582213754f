/*
 * Replaces a field's specs in a table. The undo is another ModifyFieldCommand that carries a copy
 * of the field as it stands when the undo is built, so building it before Execute keeps the
 * earlier definition.
 */
using Velvizo.MemoryDB.Storage;
using Velvizo.Database.Structure;
using Velvizo.Database;

namespace Velvizo.MemoryDB.Commands
{
    sealed class ModifyFieldCommand : IForwardCommand
    {
        public ModifyFieldCommand(long tableId, IFieldSpecs fieldSpecs)
        {
            TableId = tableId;
            FieldSpecs = fieldSpecs;
        }

        public long TableId { get; }

        public IFieldSpecs FieldSpecs { get; }

        public void CommitExtraSteps(DataStorage storage)
        { }

        public void Execute(DataStorage storage)
        {
            storage.GetTable(TableId).ModifyField(FieldSpecs);
        }

        public ICommand GetRollbackCommand(DataStorage storage)
        {
            var table = storage.GetTable(TableId);
            // The lookup uses the incoming specs' Id. If the table has no field with that id,
            // there is no earlier state to restore and RecordNotFound is thrown.
            if (!table.Specs.Fields.TryGetValue(FieldSpecs.Id, out var field))
            {
                throw new MemoryDbException(Operations.RecordNotFound);
            }

            return new ModifyFieldCommand(TableId, field.GetCopy());
        }
    }
}
