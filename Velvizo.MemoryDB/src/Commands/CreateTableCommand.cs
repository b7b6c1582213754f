/*
 * Creates a table from full table specs. Undo is a DropTableCommand that uses the id inside those
 * specs, and nothing runs at commit.
 */
using System.Runtime.CompilerServices;
using Velvizo.Database.Structure;
using Velvizo.MemoryDB.Storage;

namespace Velvizo.MemoryDB.Commands;

sealed class CreateTableCommand : IForwardCommand {

    public ITableSpecs TableSpecs { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public CreateTableCommand(ITableSpecs tableSpecs)
    {
        TableSpecs = tableSpecs;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(DataStorage storage) {
        storage.CreateTable(TableSpecs);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CommitExtraSteps(DataStorage storage) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICommand GetRollbackCommand(DataStorage storage) {
        // Storage is not read here; the table id comes entirely from the specs given to the
        // constructor.
        return new DropTableCommand(TableSpecs.Id);
    }
}
