/*
 * Compiles a call with no arguments on a component element into a ComponentCount expression, which
 * needs only the element id.
 */
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using System.Runtime.CompilerServices;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Velvizo.Execution.Compiling.Compilers { internal sealed class ChildrenCountCompiler : IFunctionCompiler, IMethodCompiler {
   /// <summary>
   /// No context or call is stored because there are no arguments to compile. Only the element type
   /// and the member are needed.
   /// </summary>
   private readonly HtmlElementType _type; private readonly ElementIdentifier _member;

   [MethodImpl(NoInlining)]
   public ChildrenCountCompiler(HtmlElementType type, ElementIdentifier member) => (_type, _member) = (type, member);

   /// <summary>
   /// The minimum and the maximum are both 0, so the call takes no arguments at all.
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
   public ICompiledExpression CompileExpression() => new ComponentCount() {
      ElementId = _member.ElementId
   };
} }
