/*
 * Builds a date-time cell from six child expressions. Each child is evaluated and converted to an
 * int before being passed to the DateTime constructor.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    [Serializable]

    sealed class DateNewDate : ICompiledExpression
    {
        public ICompiledExpression Year { get; set; }

        public ICompiledExpression Month { get; set; }

        public ICompiledExpression Day { get; set; }

        public ICompiledExpression Hour { get; set; }

        public ICompiledExpression Minute { get; set; }

        public ICompiledExpression Second { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Cell> Execute(IExecutionContext context)
        {
            // The awaits run left to right, from Year to Second, so a failing child stops the rest
            // from being evaluated. Out-of-range parts such as month 13 or second 60 make the
            // DateTime constructor throw rather than roll over.
            return (DateTime?)new DateTime((int)await this.Year.Execute(context), (int)await this.Month.Execute(context), (int)await this.Day.Execute(context), (int)await this.Hour.Execute(context), (int)await this.Minute.Execute(context), (int)await this.Second.Execute(context));
		}
    }
}
