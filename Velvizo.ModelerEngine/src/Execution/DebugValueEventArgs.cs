/*
 * Carries one debug value (a Cell) together with the local time it was created. Preview and
 * ToString both render the value through Cell.ToLocaleString, and ToString also adds a date and
 * time header.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using Velvizo.Extensibility.Operation;


namespace Velvizo.ModelerEngine.Execution
{
	internal sealed class DebugValueEventArgs: EventArgs, IDebugMessage
	{
		DateTime timeStamp;
		Cell message;

		public DateTime TimeStamp { 
			[MethodImpl(MethodImplOptions.NoInlining)] get { return this.timeStamp; }
			[MethodImpl(MethodImplOptions.NoInlining)] set { this.timeStamp = value; }
		}

		public Cell Message { 
			[MethodImpl(MethodImplOptions.NoInlining)] get { return message; }
			[MethodImpl(MethodImplOptions.NoInlining)] set { this.message = value; }
		}

		public string Preview { 
			[MethodImpl(MethodImplOptions.NoInlining)] 
			get {
				return this.GetMessage();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DebugValueEventArgs(Cell message)
		{
			this.Message = message;
			this.TimeStamp = DateTime.Now;
		}

		/// <summary>
		/// The layout matches the tree message: short date, a space and long time on one line, a
		/// blank line, then the value text with no trailing newline.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append(this.TimeStamp.ToShortDateString());
			builder.Append(" ");
			builder.AppendLine(this.TimeStamp.ToLongTimeString());
			builder.AppendLine();
			builder.Append(this.GetMessage());
			return builder.ToString();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetMessage()
		{
			return Cell.ToLocaleString(this.Message);
		}
	}

}
