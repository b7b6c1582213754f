/*
 * A serializable statement that sends a message to one indexed child of a component element. When
 * it runs, it evaluates Index, pairs that number with ElementId in a ChildTarget, and passes the
 * target, VariableId and Local to a ComponentMessageRunner. It awaits the runner before returning.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
    [Serializable]
    internal sealed class ComponentMessage : ICompiledStatement
    {
        private string _elementId;
        private ICompiledExpression _index;
        private int _variableId;
        private bool _local;

        public string ElementId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _elementId;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _elementId = value;
        }

        public ICompiledExpression Index
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _index;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _index = value;
        }

        public int VariableId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _variableId;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _variableId = value;
        }

        public bool Local
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _local;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _local = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            // This is an unboxing cast, so the index expression must yield a boxed int. A long or
            // double result throws InvalidCastException.
            var elementIndex = (int)await Index.Execute(context);
            ChildTarget target = new ChildTarget(ElementId, elementIndex);
            await new ComponentMessageRunner(context, target, VariableId, Local).Run();
            // The statement returns StatementExecutionResult.None once the runner completes.
            return StatementExecutionResult.None;
        }
    }
}
