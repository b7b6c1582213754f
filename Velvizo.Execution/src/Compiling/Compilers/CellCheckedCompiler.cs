/*
 * Compiles a two-argument call on a table element into a CompiledCellChecked expression that
 * carries the element id and the compiled row and column index expressions.
 */
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using System.Runtime.CompilerServices;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Velvizo.Execution.Compiling.Compilers { internal sealed class CellCheckedCompiler : IFunctionCompiler, IMethodCompiler {
   private readonly HtmlElementType _type; private readonly FunctionCompileContext _context; private readonly FunctionCall _call; private readonly ElementIdentifier _member;

   [MethodImpl(NoInlining)]
   public CellCheckedCompiler(HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member) => (_type, _context, _call, _member) = (type, context, call, member);

   public bool AcceptsElementType { [MethodImpl(NoInlining)] get => _type == HtmlElementType.Table; }
   /// <summary>
   /// Both the minimum and the maximum are 2, so the row and column arguments are required and no
   /// extra argument is allowed.
   /// </summary>
   public int MinParameters {
      [MethodImpl(NoInlining)]
      get => 2;
   }

   public int MaxParameters {
      [MethodImpl(NoInlining)]
      get => 2;
   }

   /// <summary>
   /// Parameters[0] is the row and Parameters[1] the column. Both are indexed without bounds
   /// checks, so the call must already hold exactly the two parameters that MinParameters and
   /// MaxParameters declare.
   /// </summary>
   [MethodImpl(NoInlining)]
   public ICompiledExpression CompileExpression() => new CompiledCellChecked() {
      ElementId = _member.ElementId,
      RowIndex = _call.Parameters[0].CompileExpression(_context),
      ColIndex = _call.Parameters[1].CompileExpression(_context)
   };
} }
