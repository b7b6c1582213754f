/*
 * Turns a name-of call into a literal at compile time: the single argument is resolved to a
 * component descriptor, its package name is filled in if missing, and the descriptor's name-of
 * form becomes the value.
 */
using Velvizo.Database.Structure;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Extensibility.Operation;
using Velvizo.Execution.Compiling.Deployment.Common;

namespace Velvizo.Execution.Compiling.Compilers
{
    internal sealed class UtilNameOfCompiler
    {
        private readonly ICompileContext _context;
        private readonly FunctionCall _call;
        public UtilNameOfCompiler(ICompileContext context, FunctionCall call)
        {
            _context = context;
            _call = call;
        }
        public ICompiledExpression Compile()
        {
            Cell value;
            // The success flag is not used; on failure the value stays null and the errors are
            // already recorded in the context.
            CompileLiteral(out value);
            return new CompiledLiteral(value);
        }
        public bool CompileLiteral(out Cell value)
        {
            bool hasError = false;
            value = null;
            // A wrong count is reported, but with two or more arguments the first is still
            // resolved, so its own errors also show; the result is false either way.
            if (_call.Parameters.Count != 1)
            {
                _context.Errors.AddParameterCountMismatch(_call.FirstToken, 1, _call.Parameters.Count);
                hasError = true;
            }
            if (_call.Parameters.Count >= 1)
            {
                ComponentDescriptorCompiler descriptorC = new ComponentDescriptorCompiler(_context, _call, _call.Parameters[0], 0);
                Deployment.Common.Descriptor descriptor;
                if (descriptorC.GetNameOfObjectCalled(out descriptor))
                {
                    // An unqualified descriptor is taken to belong to the package being compiled.
                    if (string.IsNullOrEmpty(descriptor.PackageName))
                    {
                        descriptor.PackageName = _context.CurrentPackageName;
                    }
                    value = descriptor.ToNameOf();
                }
                else
                {
                    hasError = true;
                    _context.Errors.Add(_call.Parameters[0].FirstToken, Constants.Errors_ComponentCannotBeEvaluated);
                }
            }
            return !hasError;
        }
    }
}
