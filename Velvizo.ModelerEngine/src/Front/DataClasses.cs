using Velvizo;
using Velvizo.Extensibility;
using Velvizo.Execution.Lexing;
using Velvizo.Standalone;
using Velvizo.Database.Structure;

namespace Velvizo.ModelerEngine.Front {
    using Commands.Transport;
    using Commands.Solution;
    using Solution;
}
