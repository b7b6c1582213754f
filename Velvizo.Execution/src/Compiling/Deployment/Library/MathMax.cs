/*
 * Returns the largest Cell among the Values results, compared with the Cell less-than operator.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    [Serializable()]
    sealed class MathMax : ICompiledExpression
    {
        List<ICompiledExpression> values;

        public List<ICompiledExpression> Values { get => values; set => values = value; }

        public async Task<Cell> Execute(IExecutionContext context)
        {
            Cell current = null;

            // Expressions are awaited one at a time in list order; an empty list returns null.
            foreach (ICompiledExpression expression in Values)
            {
                Cell next = await expression.Execute(context);

                // The first result seeds the maximum; for 3, 7, 5 it becomes 3, then 7, and stays
                // 7, and a tie keeps the earlier result.
                if (current == null)
                    current = next;
                else if (current < next)
                    current = next;
            }

            return current;
        }
    }
}
