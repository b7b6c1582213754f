/*
 * Holds compiled expressions keyed by field id and evaluates them into a dictionary that maps each
 * field id to its resulting Cell.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Statements
{
    [Serializable]
    internal sealed class CompiledFieldValues
    {
        public Dictionary<int, ICompiledExpression> FieldValues { get; private set; }

        public async Task<Dictionary<int, Cell>> Execute(IExecutionContext context)
        {
            var dictionary = new Dictionary<int, Cell>();
            // Each expression is awaited before the next one starts. Keys come from a dictionary,
            // so Add never meets a duplicate.
            foreach(KeyValuePair<int, ICompiledExpression> pair in FieldValues)
            {
                var value = await pair.Value.Execute(context);
                dictionary.Add(pair.Key, value);
            }
            return dictionary;
        }

        public CompiledFieldValues()
        {
            FieldValues = new Dictionary<int, ICompiledExpression>();
        }
    }
}
