/*
 * Module-level webservice declaration with an optional method expression and a list of identifier
 * tokens. Compile returns nothing and hands this node and the module context to
 * WebserviceCompiler.
 */
using Velvizo.Execution.Compiling.Compilers;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using System.Collections.Generic;
using Velvizo.Execution.SyntaxTree.Interfaces;

namespace Velvizo.Execution.SyntaxTree.Statements
{
	public sealed class WebserviceDeclaration
	{
		public IToken FirstToken { get; set; }

		public IExpression OptionalMethod { get; set; }

		public List<IToken> Identifiers { get; set; }

		public void Compile(ModuleCompileContext context)
		{
			var com = new WebserviceCompiler(this, context);
			com.Compile();
		}
	}
}
