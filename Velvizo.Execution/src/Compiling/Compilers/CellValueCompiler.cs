/*
 * Compiles a two-argument call on a table element into a CompiledCellValue expression that holds
 * the element id and the compiled row and column index expressions.
 */
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using System.Runtime.CompilerServices;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Velvizo.Execution.Compiling.Compilers { internal sealed class CellValueCompiler : IFunctionCompiler, IMethodCompiler {
   private readonly HtmlElementType _type; private readonly FunctionCompileContext _context; private readonly FunctionCall _call; private readonly ElementIdentifier _member;

   [MethodImpl(NoInlining)]
   public CellValueCompiler(HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member) => (_type, _context, _call, _member) = (type, context, call, member);

   /// <summary>
   /// Returns true only for tables. MinParameters and MaxParameters both return 2, which fixes the
   /// argument count at exactly two.
   /// </summary>
   public bool AcceptsElementType { [MethodImpl(NoInlining)] get => _type == HtmlElementType.Table; }
   public int MinParameters {
      [MethodImpl(NoInlining)]
      get => 2;
   }

   public int MaxParameters {
      [MethodImpl(NoInlining)]
      get => 2;
   }

   /// <summary>
   /// The row comes from the first argument and the column from the second, so swapping them would
   /// address the transposed cell. Indexing is unchecked, so fewer than two parameters would throw
   /// here.
   /// </summary>
   [MethodImpl(NoInlining)]
   public ICompiledExpression CompileExpression() => new CompiledCellValue() {
      ElementId = _member.ElementId,
      RowIndex = _call.Parameters[0].CompileExpression(_context),
      ColIndex = _call.Parameters[1].CompileExpression(_context)
   };
} }
