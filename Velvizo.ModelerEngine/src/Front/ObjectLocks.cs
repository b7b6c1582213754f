/*
 * Declares sync and async command contracts, each with Execute and GetResponse returning an
 * IResponse that carries a success flag and a user error message.
 */
using System.Threading.Tasks;

namespace Velvizo.ModelerEngine.Front {
    public interface IAsyncCommand {
        Task Execute();
        IResponse GetResponse();
    }

    public interface ICommand {
        void Execute();
        IResponse GetResponse();
    }

    public interface IResponse {

        bool Success { get; set; }

        string UserErrorMessage { get; set; }
        
    }


}
