/*
 * Carries one debug snapshot of a TreeArray together with the local time it was taken. Preview
 * gives a one-line summary of the tree. ToString gives a full dump: a date and time header, then
 * one line per node through the recursive PrintBranch, starting at the root with an empty prefix.
 * The date and time are formatted with the current culture's short date and long time patterns.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using Velvizo.Extensibility.Interfaces;
using Velvizo.Extensibility.Operation;
using Velvizo.Execution.Running;


namespace Velvizo.ModelerEngine.Execution
{
	internal sealed class DebugReferenceEventArgs: EventArgs, IDebugMessage
	{
		public const string EmptyText = "<empty>";
		public const string ArrayText = "<array>";
		public const string NullText = "<null>";

		DateTime timeStamp;
		TreeArray tree;

		public DateTime TimeStamp { 
			[MethodImpl(MethodImplOptions.NoInlining)] get { return this.timeStamp; }
			[MethodImpl(MethodImplOptions.NoInlining)] set { this.timeStamp = value; }
		}

		public TreeArray Tree { 
			[MethodImpl(MethodImplOptions.NoInlining)] get { return this.tree; }
			[MethodImpl(MethodImplOptions.NoInlining)] set { this.tree = value; }
		}

		/// <summary>
		/// Only the root value and whether children exist are checked. Null root with no children
		/// gives "&lt;empty&gt;", null root with children gives "&lt;array&gt;", root 5 with no
		/// children gives "5", and root 5 with children gives "&lt;array&gt;5" with no separator.
		/// </summary>
		public string Preview { 
			[MethodImpl(MethodImplOptions.NoInlining)] 
			get {
				if (this.Tree.RootValue == null)
				{
					if (this.Tree.ChildrenCount == 0)
						return "<empty>";
					else
						return "<array>";
				}
				else
				{
					if (this.Tree.ChildrenCount == 0)
						return Cell.ToLocaleString(this.Tree.RootValue);
					else
						return "<array>" + Cell.ToLocaleString(this.Tree.RootValue);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DebugReferenceEventArgs(TreeArray tree)
		{
			this.Tree = tree;
			this.TimeStamp = DateTime.Now;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			this.PrintTimeStamp(builder);
			this.PrintBranch(builder, this.Tree, "");
			return builder.ToString();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PrintTimeStamp(StringBuilder builder)
		{
			builder.Append(this.TimeStamp.ToShortDateString());
			builder.Append(" ");
			builder.AppendLine(this.TimeStamp.ToLongTimeString());
			builder.AppendLine();
		}

		/// <summary>
		/// Each node's line is "- ", then its path prefix, a space, then its value or
		/// "&lt;null&gt;". Child paths join keys with "/". For example, root 5 with child "a"=1
		/// that has child "b"=2 prints "-  5", "- a 1", "- a/b 2". The root's empty prefix keeps
		/// the first key from gaining a leading slash.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PrintBranch(StringBuilder builder, ITreeArray tree, string prefix)
		{
			builder.Append("- ");
			builder.Append(prefix);
			builder.Append(" ");
		
			if (tree.RootValue == null)
				builder.AppendLine("<null>");
			else
				builder.AppendLine(Cell.ToLocaleString(tree.RootValue));

			foreach (var child in tree)
			{
				string childPrefix = Cell.ToLocaleString(child.Key);
				if (!string.IsNullOrEmpty(prefix))
					childPrefix = prefix + "/" + childPrefix;
                this.PrintBranch(builder, child.Value, childPrefix);
     	    }
		}
	}
}
