using Velvizo;
using Velvizo.Extensibility;
using Velvizo.Execution.Elements.Core;
using Velvizo.Execution.Elements.Parameters;
using Velvizo.Execution.Lexing;
using Velvizo.Device.Interfaces;
using Velvizo.Source;
using Velvizo.Transpiling;
using Velvizo.Standalone;
using Velvizo.Standalone.Services;
using Velvizo.Standalone.Storage;
using Velvizo.Database.Structure;
using Velvizo.Database.Structure.Diff;
using Velvizo.DatabaseInterfaces;
using Velvizo.Extensibility.Execution.Space;

namespace Velvizo.ModelerEngine.Front {
    using Actions;
    using Clients;
    using Commands.Transport;
    using Commands.Solution;
    using Solution;
}
