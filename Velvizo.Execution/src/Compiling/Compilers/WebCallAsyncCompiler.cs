/*
 * Compiles an asynchronous web call statement that takes two arguments: a ref/out variable holding
 * the request and the name of a handler function in the same module. The variable becomes a
 * VariableReference and the handler a CallAddress for the current module and package. Any failure
 * reports errors and returns a CompiledErrorStatement.
 */
using System.Collections.Generic;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Library;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;

namespace Velvizo.Execution.Compiling.Compilers
{
    internal sealed class WebCallAsyncCompiler
    {
        private readonly FunctionCompileContext _context;
        private readonly FunctionCall _call;
        public WebCallAsyncCompiler(FunctionCompileContext context, FunctionCall call)
        {
            _context = context;
            _call = call;
        }
        public ICompiledStatement Compile()
        {
            // Too many arguments are reported, but compiling continues with the first two; too few
            // return at once, since index 1 is read below.
            if (_call.Parameters.Count != 2)
            {
                _context.Errors.AddParameterCountMismatch(_call.FirstToken, 2, _call.Parameters.Count);
                if (_call.Parameters.Count < 2)
                {
                    return new CompiledErrorStatement();
                }
            }
            if (_call.Parameters[0] is RefOutParameter refOut)
            {
                // The variable is resolved before the handler is checked, so both kinds of error
                // can appear for one call.
                _context.CompileVariable(refOut.NameToken, out int variableId, out bool local);
                if (CompileHandler(out CallAddress handler))
                {
                    return new WebCallAsync
                    {
                        Request = new VariableReference(variableId, local),
                        Handler = handler
                    };
                }
            }
            else
            {
                _context.Errors.Add(_call.Parameters[0].FirstToken, Constants.Errors_ExpectedReference);
            }
            return new CompiledErrorStatement();
        }

        private bool CompileHandler(out CallAddress handler)
        {
            //  WebCallAsync only accepts a reference to a local function, unlike
            //  the WebService descriptor
            if (ResolveFunction(out CompiledFunction function, out string functionName))
            {
                List<ISignatureParameter> parameters = function.Signature.Parameters;
                // The handler must take exactly two ref parameters and return nothing; a function
                // with one ref parameter, or with two that returns a value, is rejected with the
                // bad-signature error.
                if (parameters.Count == 2 &&
                    parameters[0].Sense == ParameterSense.ParameterRef &&
                    parameters[1].Sense == ParameterSense.ParameterRef &&
                    !function.Signature.ReturnsValue)
                {
                    // The descriptor carries only the function name as its tail; the module and
                    // package ids come from the current context.
                    handler = new CallAddress(new Descriptor { Tail = functionName },
                                              _context.CurrentModuleId,
                                              _context.CurrentPackageId);
                    return true;
                }
                //  Bad handler signature
                _context.Errors.Add(_call.Parameters[1].FirstToken, Constants.Errors_BadHandlerSignature);
                handler = null;
                return false;
            }
            handler = null;
            _context.Errors.Add(_call.Parameters[1].FirstToken,
                                Constants.Errors_HandlerFunctionNotFoundOrNotLocal);
            return false;
        }

        private bool ResolveFunction(out CompiledFunction function, out string identifier)
        {
            // Only a bare identifier qualifies: a qualified name or any other expression, a name
            // with the internal prefix, or a name missing from the module's compiled functions all
            // fail, and the caller then reports the not-found-or-not-local error.
            if (_call.Parameters[1] is SingleIdentifier id &&
                !id.Identifier.StartsWith(Constants.InternalVariablePrefix) &&
                _context.ModuleContext.Compiling.Functions.TryGetValue(id.Identifier, out function))
            {
                identifier = id.Identifier;
                return true;
            }
            identifier = null;
            function = null;
            return false;
        }
    }
}
