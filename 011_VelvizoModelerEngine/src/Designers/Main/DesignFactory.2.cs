using Velvizo;
using Velvizo.Extensibility;
using Velvizo.Extensibility.Execution.Space;
using Velvizo.ModelerEngine.Forms.Validation;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Node;
using Velvizo.ModelerEngine.Operations;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Tables;
using Velvizo.Execution;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.Elements;
using Velvizo.Execution.Elements.Core;
using Velvizo.Execution.Elements.Parameters;
using Velvizo.Execution.HintProviders;
using Velvizo.Desktop;
using Velvizo.Standalone;
using Velvizo.Standalone.Storage;
using Velvizo.Standalone.Services;
using Velvizo.Database.Structure;
using Velvizo.Database.Structure.Diff;
using Velvizo.DatabaseInterfaces;
using Velvizo.DatabaseManager;

namespace Velvizo.ModelerEngine.Designers.Main {
    using Designers.Overviews;
    using Designers.Queries;
    using Designers.Runners;
    using Designers.Schemas;
    using Designers.Solution;
    using Designers.Solution.NodeProperties;
    using Designers.Solution.Views;
    using Designers.ObjectsPage;
    using Designers.ObjectsPage.UI;
    using Designers.ObjectsPage.UI.Nodes;
    using Designers.ObjectsPage.UI.Tables;
    using Transpiling;
}
