/*
 * Evaluates to the serialized form of one variable. Execute fetches the context's prepare array
 * and the current value of the variable chosen by VariableId and Local. It stores that value as
 * the array's RootValue and returns ObjectSerializer's output for the array as a Cell in an
 * already completed task.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Persistence;
using Velvizo.Execution.Running;
using Velvizo.Extensibility;
using Velvizo.Extensibility.Interfaces;
using Velvizo.Extensibility.Operation;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    [Serializable]
    internal sealed class UtilSerialize : ICompiledExpression
    {
        /// <summary>
        /// Together with the local field, this picks the variable; both are passed unchanged to
        /// GetPrepareArray and GetVariableValue, so the two calls use the same key.
        /// </summary>
        private int variableId;

        public int VariableId {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return variableId;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                variableId = value;
            }
        }

        private bool local;

        public bool Local {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return local;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                local = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task<Cell> Execute(IExecutionContext context)
        {
            var array = context.GetPrepareArray(VariableId, Local);
            var vCell = context.GetVariableValue(VariableId, Local);
            // RootValue is set before Serialize runs so the output carries the value read on the
            // line above.
            array.RootValue = vCell;
            return Task.FromResult(
                (Cell)ObjectSerializer.Serialize(array));
        }
    }
}
