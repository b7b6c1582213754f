/*
 * Front-end service contract: it logs in and out, opens and closes a solution by id, runs
 * synchronous and asynchronous commands either in debug form or with exceptions caught, reports
 * maximum id and name lengths, grants locks on objects by type and id, and raises an event asking
 * for a solution update; it is also disposable.
 */
using System;
using System.Threading.Tasks;

using Velvizo;
using Velvizo.Extensibility;
using Velvizo.Execution.Lexing;
using Velvizo.Database.Structure;
using Velvizo.Standalone;
using Velvizo.ModelerEngine.Node;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Front {
    using Commands.Transport;
    using Commands.Solution;
    using Exchange;
    using Solution;
    using Styles;

    public interface IService : IDisposable {

        Factory CommandFactory { get; }

        bool Login(out string errorMessage);

        void Logout();

        bool LoginSolution(long solutionId, out string errorMessage);

        long CurrentSolutionId { get; }

        void CloseSolution();

        void ExecuteDebug(ICommand cmd);

        Task ExecuteDebug(IAsyncCommand cmd);

        void ExecuteAndCatch(ICommand cmd);

        int MaxLenIds { get; }

        int MaxLenNames { get; }

        LockAccess TryLock(DevObjectType type, long id);

        event EventHandler<UpdateSolutionEventArgs> UpdateSolutionRequest;
    }
}
