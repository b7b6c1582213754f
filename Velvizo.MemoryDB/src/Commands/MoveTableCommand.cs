/*
 * Moves a table into another package. The undo is a MoveTableCommand back to the package id that
 * the table's specs hold when the undo is built. For example, moving a table from package 3 to 7
 * gives an undo that moves it to 3.
 */
using Velvizo.MemoryDB.Storage;
using Velvizo.Database.Structure;
using Velvizo.Database;

namespace Velvizo.MemoryDB.Commands
{
    sealed class MoveTableCommand : IForwardCommand
    {
        public MoveTableCommand(long tableId, long newPackageId)
        {
            TableId = tableId;
            NewPackageId = newPackageId;
        }

        public long TableId { get; }

        public long NewPackageId { get; }

        public void CommitExtraSteps(DataStorage storage)
        { }

        public void Execute(DataStorage storage)
        {
            storage.MoveTable(TableId, NewPackageId);
        }

        public ICommand GetRollbackCommand(DataStorage storage)
        {
            // An unknown table id throws ParentNotFound.
            if (!storage.TablesPreview.ContainsKey(TableId))
            {
                throw new MemoryDbException(Operations.ParentNotFound);
            }

            var spec = storage.GetTable(TableId).Specs;

            return new MoveTableCommand(TableId, spec.PackageId);
        }
    }
}
