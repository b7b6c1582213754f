/*
 * Holds one compiled where condition: a field id, a cursor comparison operator, and a compiled
 * expression that gives the value to compare against. It has no behavior of its own, and all three
 * properties are set after construction.
 */
namespace Velvizo.Execution.Compiling.Deployment.Statements
{
    using Velvizo.Database.Operation;
    using Velvizo.Execution.Compiling.Deployment.Expressions;
    using System;
    using System.Runtime.CompilerServices;

    [Serializable]
    public sealed class CompiledWhereClause
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CompiledWhereClause()
        {
        }

        public int FieldId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public CursorConditionOperator Operation { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// Stored unevaluated; it is executed against a context to produce the comparison value.
        /// </summary>
        public ICompiledExpression Value { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    }
}
