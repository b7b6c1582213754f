/*
 * Compiles a foreach over an array into a CompiledForeachArray. Compile resolves the loop variable
 * and the array variable, builds an array descriptor from the array expression's subscripts, and
 * then compiles the loop body as a foreach block. The array expression's last subscript is not
 * compiled as a subscript. It must be a bare identifier naming the loop variable. Any other form
 * is reported as an error, but the descriptor is still built and returned.
 */
using System.Runtime.CompilerServices;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.SyntaxTree.Statements;
namespace Velvizo.Execution.Compiling.Compilers
{
    internal sealed class ForeachArrayCompiler
    {
        private readonly FunctionCompileContext _context;
        private readonly ForeachArray _statement;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ForeachArrayCompiler(FunctionCompileContext context, ForeachArray statement)
        {
            _context = context;
            _statement = statement;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ICompiledStatement Compile()
        {
            // The loop variable is resolved before the array variable. Each yields an id plus a
            // local flag, which are copied into the compiled statement and the descriptor.
            _context.CompileVariable(_statement.VariableToken, out var subscriptId, out var subscriptIsLocal);
            _context.CompileVariable(_statement.ArrayExpression.FirstToken, out var arrayId, out var arrayLocal);
            return new CompiledForeachArray
            {
                VariableSubscriptId = subscriptId,
                VariableSubscriptLocal = subscriptIsLocal,
                Descriptor = CompileArrayDescriptor(arrayId, arrayLocal),
                Body = _statement.Body.CompileBlock(_context, BlockTypes.ForeachBlock),
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private CompiledArrayDescriptor CompileArrayDescriptor(int variableArrayId, bool arrayLocal)
        {
            var descriptor = new CompiledArrayDescriptor(variableArrayId, arrayLocal);
            var parameters = _statement.ArrayExpression.Parameters;
            // The loop stops one short of the end. For a[i, j, x] iterated by x, only i and j are
            // compiled as subscripts, and x is left for LastSubscriptMatchesVariable to check.
            // With no parameters the loop runs zero times.
            for (var i = 0; i < parameters.Count - 1; i++)
            {
                var subscript = parameters[i];
                descriptor.Subscripts.Add(subscript.CompileExpression(_context));
            }

            // A mismatch adds a CannotSubscript error at the array's first token but does not stop
            // compilation, and the descriptor built so far is still returned.
            if (!LastSubscriptMatchesVariable())
            {
                _context.Errors.Add(_statement.ArrayExpression.FirstToken, Resources.CannotSubscript);
            }

            return descriptor;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool LastSubscriptMatchesVariable()
        {
            var parameters = _statement.ArrayExpression.Parameters;
            var lastIndex = parameters.Count - 1;
            // With no parameters, lastIndex is -1 and this guard fails, so the method returns
            // false. An array expression without subscripts is therefore reported as an error.
            if (parameters.Count > 0)
            {
                if (parameters[lastIndex] is SingleIdentifier identifier)
                {
                    // The last subscript must be the loop variable's own name, not just any
                    // identifier.
                    return identifier.Identifier == _statement.VariableName;
                }
            }

            return false;
        }
    }
}
