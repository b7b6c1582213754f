/*
 * Parsed where conditions, held as an ordered list. Each entry names a field by token and text, a
 * cursor comparison operator and a value expression.
 */
using Velvizo.Database.Operation;
using Velvizo.Execution.Lexing;
using System.Collections.Generic;
using Velvizo.Execution.SyntaxTree.Interfaces;

namespace Velvizo.Execution.SyntaxTree.Statements
{
	public sealed class WhereEntries
	{
		public List<WhereEntry> Entries { get; private set; } = new List<WhereEntry>();
	}

	public sealed class WhereEntry
	{
		public IToken FieldToken	{ get; set; }

		public string FieldName { get; set; }

		public CursorConditionOperator Operator { get; set; }

		public IExpression Value { get; set; }
	}
}
