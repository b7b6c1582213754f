/*
 * Evaluates the switch expression to a Cell and runs the block mapped to that value in Options.
 * When no key matches, it falls back to DefaultBlock. Matching depends on how Cell behaves as a
 * dictionary key, through its equality and hashing.
 */
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Statements
{
    [Serializable]
    internal sealed class CompiledSwitch : ICompiledStatement
    {
        private ICompiledExpression switchValue;
        private Dictionary<Cell, CompiledBlock> options;
        private CompiledBlock defaultBlock;
        public ICompiledExpression SwitchValue { get => switchValue; set => switchValue = value; }
        public Dictionary<Cell, CompiledBlock> Options { get => options; private set => options = value; }
        public CompiledBlock DefaultBlock { get => defaultBlock; set => defaultBlock = value; }
        public CompiledSwitch()
        {
            // Options is created here and has only a private setter, so code outside this class
            // fills the existing dictionary rather than replacing it.
            Options = new();
        }
        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            Cell switchValue = await SwitchValue.Execute(context);
            if (!Options.TryGetValue(switchValue, out CompiledBlock block))
                block = DefaultBlock;
            return await block.Execute(context);
        }
    }
}
