/*
 * Implements date functions as compiled expression nodes. Each node awaits its child expressions
 * with the same execution context, casts the resulting Cell to DateTime, computes one value and
 * wraps it back in a Cell. The child properties must be assigned before Execute is called.
 */
using System;
using Velvizo.Extensibility;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using System.Threading.Tasks;
using Velvizo.Execution.Running;
using Cell = Velvizo.Extensibility.Operation.Cell;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	[Serializable]
	internal sealed class DateDaysDifference : ICompiledExpression
	{
		ICompiledExpression left;
		public ICompiledExpression Left
		{
			get { return left; }
			set { left = value; }
		}
		ICompiledExpression right;
		public ICompiledExpression Right
		{
			get { return right; }
			set { right = value; }
		}
		public async Task<Cell> Execute(IExecutionContext context)
		{
            // Left is awaited fully before right starts, so the two children are evaluated one
            // after the other, never concurrently.
            var a = (DateTime) await left.Execute(context);
			var b = (DateTime) await right.Execute(context);
			// Subtracts left from right, so a later right gives a positive count; TotalDays keeps
			// the fraction, e.g. operands 36 hours apart yield 1.5.
			return (Cell) (b - a).TotalDays;
		}
	}
	[Serializable]
	internal sealed class DateEndOfMonth : ICompiledExpression
	{
		ICompiledExpression value;
		public ICompiledExpression Value
		{
			get { return value; }
			set { this.value = value; }
		}
		public async Task<Cell> Execute(IExecutionContext context)
		{
            var time = (DateTime) await value.Execute(context);
			// Gives the last day number of that month, e.g. 28 or 29 for February depending on
			// leap year.
			var dim = DateTime.DaysInMonth(time.Year, time.Month);
			// The constructed date is at midnight, so the input's time of day is dropped.
			return (Cell) new DateTime(time.Year, time.Month, dim);
		}
	}
	[Serializable]
	internal sealed class DateHour : ICompiledExpression
	{
		ICompiledExpression value;
		public ICompiledExpression Value
		{
			get { return value; }
			set { this.value = value; }
		}
		public async Task<Cell> Execute(IExecutionContext context)
		{
			var time = (DateTime) await value.Execute(context);
			// Returns the hour in 24-hour form, 0 to 23.
			return (Cell) time.Hour;
		}
	}
	[Serializable]
	internal sealed class DateMinute : ICompiledExpression
	{
		ICompiledExpression value;
		public ICompiledExpression Value
		{
			get { return value; }
			set { this.value = value; }
		}
		public async Task<Cell> Execute(IExecutionContext context)
		{
			var time = (DateTime) await value.Execute(context);
			return (Cell) time.Minute;
		}
	}
	[Serializable]
	internal sealed class DateMonth : ICompiledExpression
	{
		ICompiledExpression value;
		public ICompiledExpression Value
		{
			get { return value; }
			set { this.value = value; }
		}
		public async Task<Cell> Execute(IExecutionContext context)
		{
			var time = (DateTime) await value.Execute(context);
			// Returns the month as 1 to 12, not zero-based.
			return (Cell) time.Month;
		}
	}
}
