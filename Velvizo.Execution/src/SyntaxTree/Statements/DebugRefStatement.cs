/*
 * Syntax node for a 'debugref' statement that names a variable by token and compiles to a
 * CompiledDebugRef holding that variable's id and scope flag.
 */
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Compiling.Deployment.Statements;

namespace Velvizo.Execution.SyntaxTree.Statements
{
    /// <summary>
    /// Represents a 'debugref' statement.
    /// </summary>
    public sealed class DebugRefStatement : IStatement
    {
        private IToken _firstToken;
        private IToken _variableToken;
        public IToken FirstToken { get { return _firstToken; } set { _firstToken = value; } }
        public IToken VariableToken { get { return _variableToken; } set { _variableToken = value; } }

        public ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            // Both values are filled by CompileVariable through out parameters.
            int variableId;
            bool local;
            //compile the variable
            context.CompileVariable(VariableToken, out variableId, out local);
            return new CompiledDebugRef() { VariableId = variableId, Local = local};
        }
    }
}
