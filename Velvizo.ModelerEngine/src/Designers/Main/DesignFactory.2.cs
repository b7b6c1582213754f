using Velvizo;
using Velvizo.Extensibility;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Node;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Tables;
using Velvizo.Execution;
using Velvizo.Execution.Lexing;
using Velvizo.Standalone;
using Velvizo.Database.Structure;

namespace Velvizo.ModelerEngine.Designers.Main {
}
