/*
 * Holds the parsed content of one module: its package and module identifiers, constants,
 * functions, events, web services, variable declarations, form data and the reading errors found
 * while reading it. The dictionaries and lists are created along with the module and cannot be
 * replaced from outside, so callers fill them in place. IterateAllFunctions first walks the plain
 * functions and then the function body of each event. This gives one sequence over all code
 * bodies.
 */
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Assistance;
using Velvizo.Execution.SyntaxTree.Blocks;
using Velvizo.Execution.SyntaxTree.Declares;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Statements;
using System.Collections.Generic;

namespace Velvizo.Execution.SyntaxTree.Blocks
  {
  public sealed class Module
    {
    public ModuleType ModuleType { get; set; }
    /// <summary>
    /// A public field, unlike the other members, and the constructor leaves it null.
    /// </summary>
    public IToken FirstToken;
    public long PackageId { get; set; }
    public string PackageName { get; set; }
    public string Name { get; set; }
    public long Id { get; set; }
    public Dictionary<int, ConstantDeclaration> Constants { get; } = new Dictionary< int, ConstantDeclaration >();
    public Dictionary<int, Function> Functions { get; } = new Dictionary<int, Function>();
    public ReadingErrors Errors { get; } = new ReadingErrors();
    public Dictionary<int, WebserviceDeclaration> WebServices { get; } = new Dictionary<int, WebserviceDeclaration>();
    public CompiledFormSection Form { get; set; }
    public Dictionary<int, Event> Events { get; private set; } = new Dictionary<int, Event>();
    public List<VariablesDeclaration> VariableDeclarations { get; private set; } = new List<VariablesDeclaration>();
    public FormParameters FormParameters { get; set; }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public Module(ModuleType type, long packageId, string packageName, string name, long moduleId)
      {
      ModuleType = type;
      PackageId = packageId;
      PackageName = packageName;
      Name = name;
      Id = moduleId;
      }

    /// <summary>
    /// True only when a form section is present and is marked as the main form. A module without a
    /// form is never main.
    /// </summary>
    public bool Main => Form != null && Form.MainForm;

    /// <summary>
    /// The scanning follows the assumption that functions, events and webservices cannot be nested.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public IEnumerable<Function> IterateAllFunctions()
      {
      foreach (Function function in Functions.Values)
        yield return function;

      // Event bodies come after all plain functions, and the order within each group follows the
      // dictionary's enumeration.
      foreach (Event item in this.Events.Values)
        yield return item.FunctionBody;
      }
    }
  }
