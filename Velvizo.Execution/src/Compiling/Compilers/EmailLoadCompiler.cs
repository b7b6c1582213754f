/*
 * Compiles an email load call. The first parameter is the email object, turned into a component
 * descriptor; every later parameter is compiled as an ordinary expression, and both go into a
 * WebEmailLoad statement.
 */
using System.Collections.Generic;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Library;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;

namespace Velvizo.Execution.Compiling.Compilers
{
	internal sealed class EmailLoadCompiler
	{
		#region construction
		public EmailLoadCompiler(FunctionCompileContext context, FunctionCall call)
		{
			_context = context;
			_call     = call;
		}
		#endregion
		#region interface
		public ICompiledStatement Compile()
		{
			// With no parameters an error is recorded and a CompiledErrorStatement is returned, so
			// the caller still gets a statement.
			if(_call.Parameters.Count >= 1)
				return Compile(_call.Parameters[0]);
			else
				_context.Errors.Add(_call.FirstToken, "Expected email object as first parameter");
			return new CompiledErrorStatement();
		}
		#endregion
		#region implementation

		private ICompiledStatement Compile(IExpression objectParameter)
		{
			ComponentDescriptorCompiler compiler = new ComponentDescriptorCompiler(_context, _call, objectParameter, 1);
			return new WebEmailLoad()
			{
				Component = compiler.Compile(), Parameters = CompileParameters()
			};
		}

		private List<ICompiledExpression> CompileParameters()
		{
			List<ICompiledExpression> parameters = new List<ICompiledExpression>();
			// Starting at 1 skips the email object, which the descriptor compiler already handles.
			for(int i = 1; i < _call.Parameters.Count; i++)
			{
				parameters.Add(_call.Parameters[i].CompileExpression(_context));
			}
			return parameters;
		}

		#endregion
		#region private
		private readonly FunctionCompileContext _context;
		private readonly FunctionCall _call;
		#endregion
	}
}
