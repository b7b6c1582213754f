/*
 * Compiles a two-argument call on a table element into a ValueKeyGrid expression, built from the
 * element id and the compiled row and column index expressions.
 */
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using System.Runtime.CompilerServices;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Velvizo.Execution.Compiling.Compilers { internal sealed class CellValueKeyCompiler : IFunctionCompiler, IMethodCompiler {
   private readonly HtmlElementType _type; private readonly FunctionCompileContext _context; private readonly FunctionCall _call; private readonly ElementIdentifier _member;

   [MethodImpl(NoInlining)]
   public CellValueKeyCompiler(HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member) => (_type, _context, _call, _member) = (type, context, call, member);

   /// <summary>
   /// Both bounds are 2, so the call carries exactly one row argument and one column argument.
   /// </summary>
   public int MinParameters {
      [MethodImpl(NoInlining)]
      get => 2;
   }

   public int MaxParameters {
      [MethodImpl(NoInlining)]
      get => 2;
   }

   public bool AcceptsElementType { [MethodImpl(NoInlining)] get => _type == HtmlElementType.Table; }

   /// <summary>
   /// The two argument expressions are compiled against the same context, row first. Parameters is
   /// indexed directly, so the two-parameter count must hold before this runs.
   /// </summary>
   [MethodImpl(NoInlining)]
   public ICompiledExpression CompileExpression() => new ValueKeyGrid() {
      ElementId = _member.ElementId,
      RowIndex = _call.Parameters[0].CompileExpression(_context),
      ColIndex = _call.Parameters[1].CompileExpression(_context)
   };
} }
