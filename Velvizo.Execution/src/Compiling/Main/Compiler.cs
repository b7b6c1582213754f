/*
 * Provides small compile-time helpers: a batch context that gathers per-module contexts around one
 * CompiledSystem, per-block flags, a test for whether a $-prefixed identifier names a reserved
 * library module, and operand and parameter checks that report problems to the context's error
 * list instead of throwing. The element identifier class only carries data.
 */
using System;
using System.Collections.Generic;
using Velvizo.CommonUI.Reference;
using Velvizo.Extensibility;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Blocks;
using Velvizo.Execution.SyntaxTree.Interfaces;

namespace Velvizo.Execution.Compiling.Main
{
	/// <summary>
	/// System is fixed by the constructor; ModuleContexts starts empty and is filled through the
	/// list itself, since only replacing the list is blocked.
	/// </summary>
	sealed class BatchCompileContext
	{
		public List<ModuleCompileContext> ModuleContexts { get; private set; }

		public CompiledSystem System { get; private set; }

		public BatchCompileContext(CompiledSystem system)
		{
			ModuleContexts = new List<ModuleCompileContext>();
			System = system;
		}

	}

	sealed class BlockCompileContext
	{
		public bool ReturnReached { get; set; }

		public BlockTypes BlockType { get; set; }

		public bool CanBreakOrSkip { get; set; }
	}

	public static class CompilerServices
	{
		/// <summary>
		/// Built on the first IsLibraryName call and reused by every later call.
		/// </summary>
		private static HashSet<string> _reserved;

		public static bool IsLibraryIdentifier(string identifier)
		{
			if (string.IsNullOrEmpty(identifier) || identifier[0] != '$')
			{
				return false;
			}
		
			// Only the part between the leading $ and the first dot is checked, so "$abc.def" and
			// "$abc" both test "abc".
			return IsLibraryName(AdjustedName(identifier));
		}

		private static string AdjustedName(string identifier)
		{
			var index = identifier.IndexOf('.');

			if (index > -1)
			{
				// The substring starts after the $ and has length index - 1, so it stops just
				// before the dot: for "$ab.c", index is 3 and the result is "ab".
				return identifier.Substring(1, index - 1);
			}

			return identifier.Substring(1);
		}

		public static bool IsLibraryName(string name)
		{
			if (_reserved == null)
			{
				_reserved = new HashSet<string> { ModuleName.Core, ModuleName.Import, ModuleName.Job, ModuleName.Queue, ModuleName.Text };
			}

			return _reserved.Contains(name);
		}
	}

	static class CompileTools
	{
		public static bool CompileOperands(ICompileContext context, IExpression leftSide, IExpression rightSide, out Extensibility.Operation.Cell left, out Extensibility.Operation.Cell right)
		{
			var leftOk = leftSide.CompileValue(context, out left); 
			// The right side is compiled even when the left side has failed; only then are the two
			// results combined.
			var rightOk = rightSide.CompileValue(context, out right);

			return leftOk && rightOk;
		}

		public static int CellParameterCount(HtmlElementType type)
		{
			// A grid's cell takes two parameters (row, column); every other element type takes none.
			return type == HtmlElementType.Table ? 2 : 0;
		}

		/// <summary>
		/// A mismatch is only recorded as an error and compilation goes on.
		/// </summary>
		public static void CheckParameterCount(ICompileContext context, IToken token, int expected, int actual)
		{
			if (expected != actual)
			{
				context.Errors.AddParameterCountMismatch(token, expected, actual);
			}
		}

		public static void CheckEventParameterSense(ICompileContext context, Event ev, int index, ParameterSense sense)
		{
			// An index past the event's parameter list is skipped here, because the parameter
			// count is checked separately; the error is attached to that parameter's own name
			// token.
			if (ev.Parameters.Count > index && ev.Parameters[index].Sense != sense)
			{
				var text = string.Format(Texts.ParameterSenseMismatch, GetParameterSenseText(sense), GetParameterSenseText(ev.Parameters[index].Sense));
				context.Errors.Add(ev.Parameters[index].TokenName, text);
			}
		}

		public static string GetParameterSenseText(ParameterSense sense)
		{
			if (sense == ParameterSense.ParameterIn)
			{
				return "in";
			}
			else if (sense == ParameterSense.ParameterRef)
			{
				return "ref";
			}

			// Any sense other than in or ref is reported as "out".
			return "out";
		}
	}

	public sealed class ElementIdentifier
	{
		public ElementIdentifierType IdentifierType { get; set; }

		public HtmlElementType ElementType { get; set; }

		public string ElementId { get; set; }

		public string Attribute { get; set; }
	}
}
