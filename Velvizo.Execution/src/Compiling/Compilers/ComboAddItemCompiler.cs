/*
 * Compiles a call that adds an item, made of a value and a description, into a statement for
 * either a select element or a table cell. For a select it builds ComboAddItem from two arguments.
 * For a table it builds ComboAddItemGrid, where the first two arguments locate the cell by row and
 * column and the last two are the value and the description.
 */
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using System.Runtime.CompilerServices;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Velvizo.Execution.Compiling.Compilers { internal sealed class ComboAddItemCompiler : IStatementCompiler, IMethodCompiler { private readonly HtmlElementType _type; private readonly FunctionCompileContext _context; private readonly FunctionCall _call;
   private readonly ElementIdentifier _member;

   [MethodImpl(NoInlining)]
   public ComboAddItemCompiler(HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member) => (_type, _context, _call, _member) = (type, context, call, member);

   public bool AcceptsElementType { [MethodImpl(NoInlining)] get => _type == HtmlElementType.Select || _type == HtmlElementType.Table; }

   [MethodImpl(NoInlining)]
   public ICompiledStatement Compile() {
      // Only Select takes the plain path. Every other type, Table included, goes to CompileGrid.
      if (_type == HtmlElementType.Select) { return CompilePlain(); }
      return CompileGrid();
   }

   /// <summary>
   /// The argument count is the result of CellParameterCount for the element type plus two, one for
   /// the value and one for the description. The plain path reads indexes 0 and 1, while the grid
   /// path reads indexes 0 through 3 without bounds checks.
   /// </summary>
   public int MinParameters {
      [MethodImpl(NoInlining)]
      get => CompileTools.CellParameterCount(_type) + 2;
   }

   public int MaxParameters {
      [MethodImpl(NoInlining)]
      get => CompileTools.CellParameterCount(_type) + 2;
   }

   [MethodImpl(NoInlining)]
   private ICompiledStatement CompilePlain() => new ComboAddItem() {
      ElementId = _member.ElementId,
      Value = _call.Parameters[0].CompileExpression(_context),
      Description = _call.Parameters[1].CompileExpression(_context)
   };

   [MethodImpl(NoInlining)]
   private ICompiledStatement CompileGrid() => new ComboAddItemGrid() {
      ElementId = _member.ElementId,
      RowIndex = _call.Parameters[0].CompileExpression(_context),
      ColIndex = _call.Parameters[1].CompileExpression(_context),
      Value = _call.Parameters[2].CompileExpression(_context),
      Description = _call.Parameters[3].CompileExpression(_context)
   };
} }
