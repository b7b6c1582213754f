/*
 * Compiles a two-argument call on a table element into a ClearCellContents statement aimed at the
 * cell given by the compiled row and column expressions.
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

namespace Velvizo.Execution.Compiling.Compilers { internal sealed class ClearCellContentsCompiler : IStatementCompiler, IMethodCompiler {
   private readonly HtmlElementType _type; private readonly FunctionCompileContext _context; private readonly FunctionCall _call; private readonly ElementIdentifier _member;

   [MethodImpl(NoInlining)]
   public ClearCellContentsCompiler(HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member) => (_type, _context, _call, _member) = (type, context, call, member);

   /// <summary>
   /// Exactly two arguments are declared, which matches the two indexes that Compile reads.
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
   /// Only tables qualify, since the statement addresses a cell by its row and column.
   /// </summary>
   public bool AcceptsElementType { [MethodImpl(NoInlining)] get => _type == HtmlElementType.Table; }

   /// <summary>
   /// Parameters[0] becomes the row index and Parameters[1] the column index. Both are read
   /// unchecked, so the declared count must be enforced before Compile is called.
   /// </summary>
   [MethodImpl(NoInlining)]
   public ICompiledStatement Compile() => new ClearCellContents() {
      ElementId = _member.ElementId,
      RowIndex = _call.Parameters[0].CompileExpression(_context),
      ColIndex = _call.Parameters[1].CompileExpression(_context)
   };
} }
