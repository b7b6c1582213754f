/*
 * Compiles a call written in source into either an expression or a statement by trying the
 * possible kinds of callee in a fixed order. As an expression, an array-indexed call is handled
 * first. Then library, navigation and method calls are each tried, and anything left is compiled
 * as a call to a user function resolved through CallAddress. As a statement, library identifiers
 * and method calls are tried before falling back to a procedure call that wraps the same
 * function-call compilation. Errors are added to the context, and an unresolved or private callee
 * yields null instead of a compiled node.
 */
using System.Runtime.CompilerServices;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
namespace Velvizo.Execution.Compiling.Compilers
{
    internal sealed class FunctionCallCompiler
    {
        private readonly FunctionCompileContext _context;
        private readonly FunctionCall _call;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FunctionCallCompiler(FunctionCompileContext context, FunctionCall call)
        {
            _context = context;
            _call = call;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ICompiledExpression CompileExpression()
        {
            // The order of these checks decides which meaning wins when a call could match several
            // kinds. An array call never reaches the library, navigation or method compilers, and
            // a call the library compiler accepts is never looked up as a user function.
            if (_call.IsArray)
            {
                return CompileArrayCall();
            }

            if (LibraryCallCompiler.TryCompileExpression(_context, _call, out var libraryCall))
            {
                return libraryCall;
            }

            if (NavigateCompiler.TryCompileExpression(_context, _call, out var navigateCall))
            {
                return navigateCall;
            }

            if (MethodCompiler.TryCompileExpression(_context, _call, out var method))
            {
                return method;
            }

            return CompileFunctionCall();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ICompiledStatement CompileStatement()
        {
            // On the statement path, library calls are chosen by identifier alone, and navigation
            // is not tried. A library identifier always goes to
            // LibraryCallCompiler.CompileStatement, with no fallback to methods or procedures.
            if (CompilerServices.IsLibraryIdentifier(_call.Identifier))
            {
                return CompileLibraryStatement();
            }

            if (MethodCompiler.TryCompileStatement(_context, _call, out var method))
            {
                return method;
            }

            return CompileProcedure();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ICompiledStatement CompileLibraryStatement()
        {
            var libraryCompiler = new LibraryCallCompiler(_context, _call);
            return libraryCompiler.CompileStatement();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ICompiledStatement CompileProcedure()
        {
            // A procedure call reuses CompileFunctionCall, so its FunctionCall is null when the
            // callee is unknown or private.
            return new CompiledProcedureCall
            {
                FunctionCall = CompileFunctionCall(),
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ICompiledExpression CompileArrayCall()
        {
            // The array name must resolve to a variable. Otherwise an unknown-identifier error is
            // added and null is returned.
            if (_context.TryGetVariable(_call.Identifier, out var variableId, out var local))
            {
                return CompileArrayCall(variableId, local);
            }

            AddUnknownIdentifierError();
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ICompiledExpression CompileArrayCall(int variableId, bool local)
        {
            var compiled = new CompiledArrayCall
            {
                Descriptor = new CompiledArrayDescriptor(variableId, local),
            };
            // Every parameter becomes a subscript, in order: a[i, j] yields i then j. Unlike the
            // foreach-over-array descriptor, no subscript is held back.
            foreach (var parameter in _call.Parameters)
            {
                compiled.Descriptor.Subscripts.Add(parameter.CompileExpression(_context));
            }
            return compiled;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddUnknownIdentifierError()
        {
            var message = string.Format(Resources.UnknownIdentifier, _call.FirstToken.Text);
            _context.Errors.Add(_call.FirstToken, message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddPrivateCallError()
        {
            _context.Errors.Add(_call.FirstToken, Resources.PrivateCallNotAllowed);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private CompiledFunctionCall CompileFunctionCall()
        {
            // An unresolved name and a private callee each add one error and return null before
            // any parameter is compiled, so no signature check runs.
            if (!TryGetCallAddress(out var address))
            {
                AddUnknownIdentifierError();
                return null;
            }

            if (address.PrivateCall)
            {
                AddPrivateCallError();
                return null;
            }

            return CompileFunctionCall(address);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private CompiledFunctionCall CompileFunctionCall(CallAddress address)
        {
            var compiling = new CompiledFunctionCall
            {
                Address = address,
            };

            // Ref and out parameters are bound to a resolved variable, and every other expression
            // becomes an input parameter. Only non-null results are added to the list.
            foreach (var parameter in _call.Parameters)
            {
                var compiled = CompileParameter(parameter);
                if (compiled != null)
                {
                    compiling.Parameters.Add(compiled);
                }
            }
            // The signature check only adds errors. The compiled call is returned even when counts
            // or senses do not match.
            CheckSignatureMatch(compiling);
            return compiling;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryGetCallAddress(out CallAddress address)
        {
            return CallAddress.TryGetAddress(_call.Identifier, _context, out address);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ICompiledParameter CompileParameter(IExpression parameter)
        {
            if (parameter is RefOutParameter reference)
            {
                _context.CompileVariable(reference.NameToken, out var variableId, out var local);
                return CompileParameter(reference, variableId, local);
            }
            return new CompiledParameterIn
            {
                Expression = parameter.CompileExpression(_context),
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ICompiledParameter CompileParameter(RefOutParameter reference, int variableId, bool local)
        {
            if (reference.Sense == ParameterSense.ParameterOut)
            {
                return new CompiledParameterOut(variableId, local);
            }
            return new CompiledParameterRef(variableId, local);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckSignatureMatch(CompiledFunctionCall compiling)
        {
            var signature = compiling.Address.Function.Signature;
            var parameterCount = signature.Parameters.Count;
            // A count mismatch reports a single error and skips the sense check. A routine with no
            // parameters called with one gets RoutineNotTakeParameters. One expecting 2 but called
            // with 3 gets ExpectedParameters formatted with 2.
            if (compiling.Parameters.Count != parameterCount)
            {
                string message;
                if (parameterCount == 0)
                {
                    message = Resources.RoutineNotTakeParameters;
                }
                else
                {
                    message = string.Format(Resources.ExpectedParameters, parameterCount);
                }
                _context.Errors.Add(_call.FirstToken, message);
                return;
            }

            var match = true;
            // Senses are compared position by position, and the loop stops at the first mismatch,
            // so at most one sense error is reported. For example, if the signature's second
            // parameter is ref and the call passes out there, the check fails at index 1.
            for (var i = 0; match && i < parameterCount; i++)
            {
                var parameterSense = compiling.Parameters[i].Sense;
                var mustMatchSense = signature.Parameters[i].Sense;
                if (parameterSense != mustMatchSense)
                {
                    _context.Errors.Add(_call.FirstToken, Resources.ParameterSenseMismatch);
                    match = false;
                }
            }
        }
    }
}
