/*
 * Declaration node listing variable names together with their tokens. Compiling runs
 * VariableDeclarationCompiler for its effect on the context and emits no statement of its own.
 */
using Velvizo.Execution.Compiling.Compilers;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using System.Collections.Generic;
using Velvizo.Execution.SyntaxTree.Interfaces;

namespace Velvizo.Execution.SyntaxTree.Statements
{
	public sealed class VariablesDeclaration : IStatement
	{
		public IToken FirstToken { get; set; }

		public List<VariableEntry> Variables { get; private set; } = new List<VariableEntry>();

		public ICompiledStatement CompileStatement(FunctionCompileContext context)
		{
			var com = new VariableDeclarationCompiler(this, context);
			com.Compile();
			// Null means the declaration leaves nothing to execute, so callers must accept a null
			// compiled statement.
			return null;
		}

		/// <summary>
		/// Keeps each name's token alongside its text.
		/// </summary>
		public sealed class VariableEntry
		{
			public IToken TokenName { get; set; }

			public string VariableName { get; set; }
		}
	}
}
