/*
 * Compiles a call that clears a combo's items into a statement. It builds ComboClear for a select
 * element or ComboClearGrid for a table cell. The select form needs only the element id, while the
 * table form also compiles the row and column arguments.
 */
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using System.Runtime.CompilerServices;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Velvizo.Execution.Compiling.Compilers { internal sealed class ComboClearCompiler : IStatementCompiler, IMethodCompiler {
   private readonly HtmlElementType _type; private readonly FunctionCompileContext _context; private readonly FunctionCall _call;
   private readonly ElementIdentifier _member;

   /// <summary>
   /// The argument count is exactly the result of CellParameterCount for the element type, with
   /// nothing added, because clearing takes no value arguments beyond the cell location.
   /// </summary>
   public int MinParameters {
      [MethodImpl(NoInlining)]
      get => CompileTools.CellParameterCount(_type);
   }

   public int MaxParameters {
      [MethodImpl(NoInlining)]
      get => CompileTools.CellParameterCount(_type);
   }

   [MethodImpl(NoInlining)]
   public ComboClearCompiler(HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member) => (_type, _context, _call, _member) = (type, context, call, member);

   public bool AcceptsElementType { [MethodImpl(NoInlining)] get => _type == HtmlElementType.Select || _type == HtmlElementType.Table; }

   [MethodImpl(NoInlining)]
   public ICompiledStatement Compile() {
      if (_type == HtmlElementType.Select) { return CompilePlain(); }
      return CompileGrid();
   }

   /// <summary>
   /// No parameters are read here, so the plain form ignores the call's arguments entirely.
   /// </summary>
   [MethodImpl(NoInlining)]
   private ICompiledStatement CompilePlain() => new ComboClear() {
      ElementId = _member.ElementId
   };

   /// <summary>
   /// The row is Parameters[0] and the column is Parameters[1]. Both are read unchecked, so the
   /// count from CellParameterCount must already allow two arguments.
   /// </summary>
   [MethodImpl(NoInlining)]
   private ICompiledStatement CompileGrid() => new ComboClearGrid() {
      ElementId = _member.ElementId,
      RowIndex = _call.Parameters[0].CompileExpression(_context),
      ColIndex = _call.Parameters[1].CompileExpression(_context)
   };
} }
