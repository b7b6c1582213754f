/*
 * Compiles a transaction statement by compiling its main block with the transaction block type and
 * wrapping the result in a CompiledTransaction.
 */
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Statements;

namespace Velvizo.Execution.Compiling.Compilers
{
    internal sealed class TransactionCompiler
    {
        private readonly FunctionCompileContext _context;
        private readonly TransactionStatement _statement;

        public TransactionCompiler(FunctionCompileContext context, TransactionStatement statement)
        {
            _context = context;
            _statement = statement;
        }

        public ICompiledStatement Compile()
        {
            return new CompiledTransaction
                   {
                       MainBlock = _statement.MainBlock.CompileBlock(_context, BlockTypes.TransactionBlock)
                   };
        }
    }
}
