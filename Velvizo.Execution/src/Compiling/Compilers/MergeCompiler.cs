/*
 * Compiles a merge statement into a CompiledMerge. The first token of each side is resolved
 * through the function compile context to a variable id and a local flag. Each side's parameters
 * are compiled into subscripts. When both sides name the same variable, an error is recorded, but
 * the merge is still built and returned.
 */
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.SyntaxTree.Statements;
using System;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Compiling.Compilers 
{
	internal sealed class MergeCompiler
	{
		private readonly FunctionCompileContext _context;
		private readonly MergeStatement _statement;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public MergeCompiler(FunctionCompileContext context, MergeStatement statement) 
		{
			_context = context;
			_statement = statement;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ICompiledStatement Compile() 
		{
			CompiledArrayDescriptor left = GetArrayDescriptor(_statement.LeftSide.FirstToken);
			CompiledArrayDescriptor right = GetArrayDescriptor(_statement.RightSide.FirstToken);

			if(SameArray(left, right)) 
			{
				// The error is attached to the right side's token, so it points at the second
				// reference to the array.
				_context.Errors.Add(_statement.RightSide.FirstToken, MYcw9uffxdYPAXmUtn.pyM1eVFCveMv9BuGJ6(22440));
			}

			CompiledMerge merge = new CompiledMerge 
			{
				LeftSide = left,
				RightSide = right
			};

			// Subscripts are compiled in parameter order, left side first, which also fixes the
			// order in which their compile errors are added.
			foreach(IExpression p in _statement.LeftSide.Parameters) 
			{
				merge.LeftSide.Subscripts.Add(p.CompileExpression(_context));
			}

			foreach(IExpression p in _statement.RightSide.Parameters) 
			{
				merge.RightSide.Subscripts.Add(p.CompileExpression(_context));
			}

			return merge;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool SameArray(CompiledArrayDescriptor left, CompiledArrayDescriptor right) 
		{
			// Matching ids alone are not enough, because a local and a non-local variable may
			// share an id, so the local flags must match too.
			return left != null && right != null && left.VariableId == right.VariableId && left.Local == right.Local;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private CompiledArrayDescriptor GetArrayDescriptor(IToken token) 
		{
			Int32 variableId;
			Boolean local;
			// The context turns the token into its id and scope flag, and the descriptor keeps
			// only these two values.
			_context.CompileVariable(token, out variableId, out local);
			return new CompiledArrayDescriptor(variableId, local);
		}
	}
}
