/*
 * Compiles a two-argument call on a table element into a FocusGridElement statement instead of an
 * expression. The statement targets the cell given by the compiled row and column expressions.
 */
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using System.Runtime.CompilerServices;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Velvizo.Execution.Compiling.Compilers { internal sealed class CellFocusCompiler : IStatementCompiler, IMethodCompiler {
   /// <summary>
   /// The context is used only to compile the argument expressions, and the member supplies the id
   /// of the target element.
   /// </summary>
   private readonly HtmlElementType _type; private readonly FunctionCompileContext _context; private readonly FunctionCall _call; private readonly ElementIdentifier _member;

   [MethodImpl(NoInlining)]
   public CellFocusCompiler(HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member) => (_type, _context, _call, _member) = (type, context, call, member);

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
   /// Both arguments are compiled through the same context, the row from index 0 and then the
   /// column from index 1. The indexes are read unchecked, so this relies on the fixed count of two
   /// parameters.
   /// </summary>
   [MethodImpl(NoInlining)]
   public ICompiledStatement Compile() => new FocusGridElement() {
      ElementId = _member.ElementId,
      RowIndex = _call.Parameters[0].CompileExpression(_context),
      ColIndex = _call.Parameters[1].CompileExpression(_context)
   };
} }
