/*
 * Update statement node carrying the target table, the field values to assign and the where
 * conditions. Compiling hands it to UpdateCompiler. TableIdentifier and CursorName read through
 * Table, so Table must be set before either is used.
 */
using Velvizo.Execution.Compiling.Compilers;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using System.Collections.Generic;
using System.Linq;
using Velvizo.Execution.SyntaxTree.Interfaces;

namespace Velvizo.Execution.SyntaxTree.Statements
{
	internal sealed class UpdateStatement : IFieldStatement
	{
		public IToken FirstToken { get; set; }

		public IToken LastToken { get; set; }

		public TableNode Table { get; set; }

		public FieldValues Values { get; set; }

		public WhereEntries Conditions { get; set; }

		public string TableIdentifier => Table.TableIdentifier;

		public string CursorName => Table.CursorToken.Text;

		/// <summary>
		/// The closing token is the same token as LastToken.
		/// </summary>
		public IToken ClosingToken => LastToken;

		/// <summary>
		/// An update has no nested statements, so an empty sequence is returned rather than null.
		/// </summary>
		public IEnumerable<IStatement> ChildStatements => Enumerable.Empty<IStatement>();

		public ICompiledStatement CompileStatement(FunctionCompileContext context)
		{
			var com = new UpdateCompiler(context, this);
			return com.Compile();
		}
	}
}
