/*
 * Compiles a switch statement into a CompiledSwitch: first the switch expression and default
 * block, then each row's constant values, each mapped to its compiled block. Along the way it
 * tracks whether any compiled branch can finish without returning, and if none can, the context is
 * told that the switch returns unconditionally.
 */
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.SyntaxTree.Statements;
using Velvizo.Extensibility.Operation;
using Velvizo.Execution.Compiling.Deployment.Common;

namespace Velvizo.Execution.Compiling.Compilers
{
    internal sealed class SwitchCompiler
    {
        private readonly FunctionCompileContext _context;
        private readonly SwitchStatement _switch;
        /// <summary>
        /// Set once any compiled branch does not end in a return, and never set back to false later
        /// in the same Compile call.
        /// </summary>
        private bool _fallsThrough;
        public SwitchCompiler(FunctionCompileContext context, SwitchStatement statement)
        {
            _context = context;
            _switch = statement;
        }
        public ICompiledStatement Compile()
        {
            // Reset so that a second Compile call does not inherit the previous result.
            _fallsThrough = false;
            CompiledSwitch ret = new CompiledSwitch
                                 {
                                    SwitchValue = _switch.SwitchExpression.CompileExpression(_context),
                                    DefaultBlock = _switch.Default.CompileBlock(_context, BlockTypes.SwitchBlock)
                                 };
            // Must run right after the default block is compiled, because it reads the context's
            // flag for the most recently compiled block.
            CheckFallsThrough();
            foreach (SwitchStatement.SwitchRow e in _switch.Entries)
            {
                e.Block.CompileBlock(_context, BlockTypes.SwitchBlock);
                foreach (IExpression exp in e.Expressions)
                {
                    Cell val;
                    // Only expressions that compile to a constant Cell become options; any other
                    // expression adds nothing here.
                    if (exp.CompileValue(_context, out val))
                    {
                        // A value repeated within or across rows keeps its first block, and the
                        // later one is reported as a duplicate on the row's token.
                        if (ret.Options.ContainsKey(val))
                        {
                            _context.Errors.Add(e.Token, Constants.Errors_DuplicateOption);
                        }
                        else
                        {
                            ret.Options.Add(val, e.Block.CompileBlock(_context, BlockTypes.SwitchBlock));
                            // Example: default ends in a return, option 1's block returns and
                            // option 2's does not; the check after option 2 sets the flag, so no
                            // unconditional return is announced.
                            CheckFallsThrough();
                        }
                    }
                }
            }
            if (!_fallsThrough)
            {
                //  If the switch output doesn't fall through, it means that all possible switch
                //  branches end up in a return statement, so everything after the switch is 
                //  unreachable.
                _context.NotifyUnconditionalReturn();
            }
            return ret;
        }

        private void CheckFallsThrough()
        {
            if (!_fallsThrough)
            {
                if (!_context.LastBlockReturned)
                {
                    _fallsThrough = true;
                }
            }
        }
    }
}
