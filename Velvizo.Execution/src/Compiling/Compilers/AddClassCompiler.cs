using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Compiling.Deployment.Statements;

namespace Velvizo.Execution.Compiling.Compilers
{
	/// <summary>
	/// 	Implements a compiler for internal CSSClass methods bound to an user interface element.
	/// </summary>
	internal sealed class AddClassCompiler : IStatementCompiler, IMethodCompiler
	{
		private readonly MethodCompiler.CompilerParameters _parameters;

		/// <summary>
		/// 	Creates a new instance of a AddClassCompiler.
		/// </summary>
		/// <param name="parameters">
		/// 	The context, call and target element of the call to the method.
		/// </param>
		public AddClassCompiler(MethodCompiler.CompilerParameters parameters)
		{
			// The parameters bundle the context, call and target element; this compiler keeps no
			// other state.
			_parameters = parameters;
		}

		/// <summary>
		/// 	Gets the minimum number of arguments that the call must specify.
		/// </summary>
		public int MinParameters { get { return 1; } }

		/// <summary>
		/// 	Gets the maximum number of arguments that the call can specify.
		/// </summary>
		public int MaxParameters { get { return 2; } }

		/// <summary>
		/// 	Determines whether this compiler accepts as target of its methods a given element type.
		/// </summary>
		public bool AcceptsElementType { get { return true; } }

		/// <summary>
		/// 	Compiles the method into a compiled statement that can be collected and executed by a VirtualMachine when executing an application.
		/// </summary>
		/// <returns>
		/// 	An <see cref="ICompiledStatement">ICompiledStatement</see> that represents the methods performed in the user interface.
		/// </returns>
		public ICompiledStatement Compile()
		{
			// Only the first argument is compiled. A second argument passes the parameter count
			// check but is never read here, so it has no effect on the compiled statement.
			return new AddClass
			{
				ElementId = _parameters.Identifier.ElementId,
				ClassName = _parameters.Call.Parameters[0].CompileExpression(_parameters.Context)
			};
		}
	}
}
