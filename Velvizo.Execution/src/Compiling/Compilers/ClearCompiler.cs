/*
 * Compiles a call with no arguments on a component element into a ClearElementContent statement
 * that targets the element by its id.
 */
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Interfaces;
using System.Runtime.CompilerServices;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Velvizo.Execution.Compiling.Compilers { internal sealed class ClearCompiler : IStatementCompiler, IMethodCompiler {
   /// <summary>
   /// Only the element type and the member are kept. With no arguments, there is nothing to compile
   /// against a context.
   /// </summary>
   private readonly HtmlElementType _type; private readonly ElementIdentifier _member;

   [MethodImpl(NoInlining)]
   public ClearCompiler(HtmlElementType type, ElementIdentifier member) => (_type, _member) = (type, member);

   /// <summary>
   /// Zero is both the minimum and the maximum, so the call takes no arguments.
   /// </summary>
   public int MinParameters {
      [MethodImpl(NoInlining)]
      get => 0;
   }

   public int MaxParameters {
      [MethodImpl(NoInlining)]
      get => 0;
   }

   public bool AcceptsElementType { [MethodImpl(NoInlining)] get => _type == HtmlElementType.Component; }

   [MethodImpl(NoInlining)]
   public ICompiledStatement Compile() => new ClearElementContent() {
      ElementId = _member.ElementId
   };
} }
