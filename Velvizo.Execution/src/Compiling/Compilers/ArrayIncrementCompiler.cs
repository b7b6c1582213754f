using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Compiling.Deployment.Setters;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.SyntaxTree.Statements;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Compilers
{
	/// <summary>
	/// 	Implements a statement compiler for an ArrayIncrement expression.
	/// </summary>
	internal sealed class ArrayIncrementCompiler
	{
		private readonly FunctionCompileContext _context;
		private readonly ArrayIncrement _statement;

		/// <summary>
		/// 	Creates a new instance of an ArrayIncrementCompiler.
		/// </summary>
		/// <param name="context">
		/// 	The context for the compilation of a user function.
		/// </param>
		/// <param name="statement">
		/// 	The statement of an increment of an array reference by a constant.
		/// </param>
		public ArrayIncrementCompiler(FunctionCompileContext context, ArrayIncrement statement)
		{
			_context = context;
			_statement = statement;
		}

		/// <summary>
		/// 	Compiles the array increment.
		/// </summary>
		/// <returns>
		/// 	An <see cref="ICompiledStatement">ICompiledStatement</see> that represents the assignment
		/// 	to an array item in an expression context.
		/// </returns>
		public ICompiledStatement Compile()
		{
			int variableId;
			bool local;

			// The same variable identity feeds both the read and the write, so the increment
			// updates the item it read.
			_context.CompileVariable(_statement.ArrayExpression.FirstToken, out variableId, out local);

			var setter = GetCompiledArraySet(variableId, local);
			var caller = GetCompiledArrayCall(variableId, local);

			// The constant comes from the statement itself and becomes a literal. For example,
			// a[i]++ with a constant of 1 compiles to a set of a[i] to a[i] + 1.
			var constant = new CompiledLiteral(_statement.Constant);
			var sum = new CompiledSum(caller, constant);

			return new CompiledAssignment(setter, sum);
		}

		/// <summary>
		/// The subscript expressions are compiled separately for the read and for the write, so
		/// they are evaluated twice per increment.
		/// </summary>
		private CompiledArrayCall GetCompiledArrayCall(int variableId, bool local)
		{
			var descriptor = new CompiledArrayDescriptor(variableId, local);

			foreach (IExpression subscript in _statement.ArrayExpression.Parameters)
				descriptor.Subscripts.Add(subscript.CompileExpression(_context));

			return new CompiledArrayCall { Descriptor = descriptor };
		}

		private CompiledArraySet GetCompiledArraySet(int variableId, bool local)
		{
			var arraySet = new CompiledArraySet { Local = local, VariableId = variableId };

			foreach (IExpression subscript in _statement.ArrayExpression.Parameters)
				arraySet.Subscripts.Add(subscript.CompileExpression(_context));

			return arraySet;
		}
	}
}
