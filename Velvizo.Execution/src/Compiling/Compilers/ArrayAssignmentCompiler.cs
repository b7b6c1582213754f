using System;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Setters;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Statements;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Compilers
{
	/// <summary>
	/// 	Implements a statement compiler for an AssignmentStatement expression.
	/// </summary>
	internal sealed class ArrayAssignmentCompiler
	{
		private readonly FunctionCompileContext _context;
		private readonly ArrayAssignment _statement;

		/// <summary>
		/// 	Creates a new instance of an ArrayAssignmentCompiler.
		/// </summary>
		/// <param name="context">
		/// 	The context for the compilation a user function.
		/// </param>
		/// <param name="statement">
		/// 	The statement of an assignment of a value to an array reference.
		/// </param>
		public ArrayAssignmentCompiler(FunctionCompileContext context, ArrayAssignment statement)
		{
			_context = context;
			_statement = statement;
		}

		/// <summary>
		/// 	Compiles the array assignment.
		/// </summary>
		/// <returns>
		/// 	An <see cref="ICompiledStatement">ICompiledStatement</see> that represents the assignment
		/// 	to an array item in an expression context.
		/// </returns>
		public ICompiledStatement Compile()
		{
			int variableId;
			bool local;

			// The variable is resolved from the first token of the array expression; variableId
			// and local together locate the array, so the setter and any read of the current value
			// must use the same pair.
			_context.CompileVariable(_statement.ArrayExpression.FirstToken, out variableId, out local);

			var setter = GetCompiledArraySet(variableId, local);
			var expression = _statement.Value.CompileExpression(_context);
			// For compound operators the current item value is read and combined with the new
			// value. For example, a[i] += 5 compiles to a set of a[i] to the sum of a[i] and 5. A
			// plain assignment uses the value alone.
			var operation = GetOperation(variableId, local, expression);

			return new CompiledAssignment(setter, operation);
		}

		private CompiledArraySet GetCompiledArraySet(int variableId, bool local)
		{
			var arraySet = new CompiledArraySet { Local = local, VariableId = variableId };

			foreach (IExpression subscript in _statement.ArrayExpression.Parameters)
				arraySet.Subscripts.Add(subscript.CompileExpression(_context));

			return arraySet;
		}

		/// <summary>
		/// The subscripts are compiled a second time, separately from the setter's copy. A compound
		/// assignment therefore evaluates each subscript once for the read and once for the write.
		/// </summary>
		private CompiledArrayCall GetCompiledArrayCall(int variableId, bool local)
		{
			var descriptor = new CompiledArrayDescriptor(variableId, local);

			foreach (IExpression subscript in _statement.ArrayExpression.Parameters)
				descriptor.Subscripts.Add(subscript.CompileExpression(_context));

			return new CompiledArrayCall { Descriptor = descriptor };
		}

		private ICompiledExpression GetOperation(int variableId, bool local, ICompiledExpression right)
		{
			switch (_statement.AssignType)
			{
				case AssignmentTypes.AssignPlus:

					return new CompiledSum(GetCompiledArrayCall(variableId, local), right);

				case AssignmentTypes.AssignConcatenate:

					return new CompiledConcatenation(GetCompiledArrayCall(variableId, local), right);

				case AssignmentTypes.AssignDivide:

					return new CompiledDivision(GetCompiledArrayCall(variableId, local), right);

				case AssignmentTypes.AssignEqual:

					return right;

				case AssignmentTypes.AssignMinus:

					return new CompiledSubtraction(GetCompiledArrayCall(variableId, local), right);

				case AssignmentTypes.AssignModulo:

					return new CompiledModulo(GetCompiledArrayCall(variableId, local), right);

				case AssignmentTypes.AssignMultiply:

					return new CompiledProduct(GetCompiledArrayCall(variableId, local), right);

				// Any assignment type not listed here fails compilation with its name in the
				// exception message.
				default:

					throw new NotImplementedException(_statement.AssignType.ToString());
			}
		}
	}
}
