/*
 * Node for a parameter list that cannot itself be compiled as an expression or a constant value.
 * Each compile path records an error at FirstToken and returns a placeholder instead of throwing.
 */
using System;
using System.Collections.Generic;

using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Lexing;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.SyntaxTree.Intermediate
{
	[Serializable]
	sealed class ParameterList : IExpression
	{
		public IToken FirstToken { get; set; }

		public List<IExpression> Parameters { get; private set; } = new List<IExpression>();


		public ParameterList(IToken token)
		{
			FirstToken = token;
		}


		public ICompiledExpression CompileExpression(ICompileContext context)
		{
			context.Errors.Add(FirstToken, MYcw9uffxdYPAXmUtn.pyM1eVFCveMv9BuGJ6(150));
			// A literal zero is returned so the caller still receives an expression object once
			// the error is logged.
			return new CompiledLiteral((Cell)(int?)0);
		}


		public bool CompileValue(ICompileContext context, out Cell value)
		{
			context.Errors.Add(FirstToken, MYcw9uffxdYPAXmUtn.pyM1eVFCveMv9BuGJ6(150));
			value = new Cell();

			// False tells the caller that no constant was produced; the empty Cell exists only to
			// satisfy the out parameter.
			return false;
		}
	}
}
