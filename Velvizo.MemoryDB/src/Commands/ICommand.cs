/*
 * Defines a command that acts on a DataStorage passed into Execute.
 */
using Velvizo.MemoryDB.Storage;

namespace Velvizo.MemoryDB.Commands
{
    interface ICommand
    {
        void Execute(DataStorage storage);
    }
}
