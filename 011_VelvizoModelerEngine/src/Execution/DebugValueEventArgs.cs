using System;
using System.Runtime.CompilerServices;
using System.Text;
using Velvizo.Extensibility.Operation;

using mtd = System.Runtime.CompilerServices.MethodImplAttribute;
using opt = System.Runtime.CompilerServices.MethodImplOptions;

namespace Velvizo.ModelerEngine.Execution
{
	/// <summary>
	/// Debug message carrying a single value and the local time it was created.
	/// </summary>
	internal sealed class DebugValueEventArgs: EventArgs, IDebugMessage
	{
		DateTime timeStamp;
		Cell message;

		public DateTime TimeStamp { 
			[mtd(opt.NoInlining)] get { return this.timeStamp; }
			[mtd(opt.NoInlining)] set { this.timeStamp = value; }
		}

		public Cell Message { 
			[mtd(opt.NoInlining)] get { return message; }
			[mtd(opt.NoInlining)] set { this.message = value; }
		}

		public string Preview { 
			[mtd(opt.NoInlining)] 
			get {
				// Same text as the body of ToString, without the timestamp.
				return this.GetMessage();
			}
		}

		[mtd(opt.NoInlining)]
		public DebugValueEventArgs(Cell message)
		{
			this.Message = message;
			// Local time; ToString formats it with the current culture.
			this.TimeStamp = DateTime.Now;
		}

		[mtd(opt.NoInlining)]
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

		[mtd(opt.NoInlining)]
		private string GetMessage()
		{
			return Cell.ToLocaleString(this.Message);
		}
	}

}
