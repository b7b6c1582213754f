/*
 * Registers each variable of a declaration in the function being compiled, in declaration order,
 * reporting a duplicate-name error for any name already defined at the current level instead of
 * adding it.
 */
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Statements;

namespace Velvizo.Execution.Compiling.Compilers
{
    internal sealed class VariableDeclarationCompiler
    {
        private readonly VariablesDeclaration _declaration;
        private readonly FunctionCompileContext _context;
        public VariableDeclarationCompiler(VariablesDeclaration declaration, FunctionCompileContext context)
        {
            _declaration = declaration;
            _context = context;
        }
        public void Compile()
        {
            foreach (VariablesDeclaration.VariableEntry variableEntry in _declaration.Variables)
            {
                CompileVariable(variableEntry);
            }
        }

        private void CompileVariable(VariablesDeclaration.VariableEntry variable)
        {
            // A name that clashes at this level is not added, so only the earlier definition stays
            // registered.
            if (_context.IdentifierDefinedInCurrentLevel(variable.VariableName))
            {
                _context.Errors.AddDuplicateName(variable.TokenName);
            }
            else
            {
                _context.Compiling.Variables.Add(variable.VariableName);
            }
        }
    }
}
