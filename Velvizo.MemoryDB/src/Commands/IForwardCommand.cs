/*
 * Extends ICommand with an extra commit step and a method that returns a rollback ICommand for a
 * given storage.
 */
using Velvizo.MemoryDB.Storage;

namespace Velvizo.MemoryDB.Commands
{
    interface IForwardCommand : ICommand
    {
        void CommitExtraSteps(DataStorage storage);

        ICommand GetRollbackCommand(DataStorage storage);
    }
}
