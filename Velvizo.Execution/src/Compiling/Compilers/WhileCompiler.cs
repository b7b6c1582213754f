/*
 * Compiles a while loop into a CompiledWhile by compiling the condition first and then the body
 * with the while block type, both in the same function context.
 */
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Statements;

namespace Velvizo.Execution.Compiling.Compilers
{
    internal sealed class WhileCompiler
    {
        private readonly FunctionCompileContext _context;
        private readonly WhileStatement _while;

        public WhileCompiler(FunctionCompileContext context, WhileStatement statement)
        {
            _context = context;
            _while = statement;
        }

        public ICompiledStatement Compile()
        {
            CompiledWhile cWhile = new CompiledWhile
                                   {
                                       Condition = _while.Condition.CompileExpression(_context),
                                       Block = _while.Body.CompileBlock(_context, BlockTypes.WhileBlock)
                                   };
            return cWhile;
        }
    }
}
