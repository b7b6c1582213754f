/*
 * Compiles a parameterless focus method on an element into a FocusElement statement that carries
 * only the element id.
 */
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;

namespace Velvizo.Execution.Compiling.Compilers
{
	internal sealed class FocusCompiler : IStatementCompiler, IMethodCompiler
	{
		#region construction
		public FocusCompiler(ElementIdentifier member)
		{
			_member = member;
		}
		#endregion
		#region interface
		public int  MinParameters => 0;
		public int  MaxParameters => 0;
		public bool AcceptsElementType => true;
		public ICompiledStatement Compile()
		{
			return new FocusElement() {ElementId = _member.ElementId};
		}
		#endregion
		#region private
		private readonly ElementIdentifier  _member;
		#endregion
	}
}
