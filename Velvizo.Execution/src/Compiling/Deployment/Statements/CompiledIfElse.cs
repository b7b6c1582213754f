/*
 * Runs a compiled if / else-if / else statement. Execute asks SelectBlock for a block and runs it,
 * passing that block's result back. If no condition holds and there is no else block, nothing runs
 * and None is returned. Conditions are evaluated in list order, and evaluation stops at the first
 * true one. CompiledIfBlock pairs one condition with the block it guards.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Velvizo.Execution.Running;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using System.Collections.Generic;

namespace Velvizo.Execution.Compiling.Deployment.Statements
{
    [Serializable]
    sealed class CompiledIfElse : ICompiledStatement
    {
        List<CompiledIfBlock> ifs;

        CompiledBlock optionalElse;

        public List<CompiledIfBlock> Ifs
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ifs; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { ifs = value; }
        }
        public CompiledBlock OptionalElse
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return optionalElse; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { optionalElse = value; }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            CompiledBlock block = await SelectBlock(context);

            if (block != null)
            {
                return await block.Execute(context);
            }
            else
            {
                return StatementExecutionResult.None;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<CompiledBlock> SelectBlock(IExecutionContext context)
        {
            CompiledBlock result = null;
            int i = 0;

            // The loop ends once a block is chosen or the list runs out. Example: conditions
            // false, true, true select the second block, and the third condition is never
            // evaluated, so its side effects never happen.
            while ((result == null) && (i < Ifs.Count))
            {
                var current = Ifs[i];
                // The condition's result is converted with an explicit cast to bool. The index
                // only advances when the condition is false.
                if ((bool)await current.Condition.Execute(context))
                {
                    result = current.IfBlock;
                }
                else
                {
                    i++;
                }
            }
            // The else block is considered only when no condition matched. If it is null, result
            // stays null and Execute returns None.
            if ((result == null) && OptionalElse != null)
            {
                result = OptionalElse;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CompiledIfElse()
        {
            // Ifs starts as an empty list, so Count is valid before any branches are added. With
            // zero branches, only the else block can run.
            this.ifs = new List<CompiledIfBlock>();
        }
    }

    [Serializable]
    sealed class CompiledIfBlock
    {
        Expressions.ICompiledExpression condition;

        CompiledBlock ifBlock;

        public Expressions.ICompiledExpression Condition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return condition; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { condition = value; }
        }
        public CompiledBlock IfBlock
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ifBlock; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { ifBlock = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CompiledIfBlock()
        {
        }
    }
}
