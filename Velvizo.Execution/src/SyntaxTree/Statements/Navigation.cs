/*
 * Compiles a redirect statement into one of two forms, chosen from its parameter list. If the
 * first parameter is a plain identifier whose name begins with "@", the statement becomes a call
 * to "Velvizo::CallExecution" that is compiled by NavigateCompiler. Otherwise a single parameter
 * is compiled as the URL of a CompiledURL, after the context is told of an unconditional return.
 * Any other list of parameters is reported as an error and compiled to an error statement.
 */
using System;
using System.Collections.Generic;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Compilers;
using Velvizo.Execution.SyntaxTree.Expressions;

namespace Velvizo.Execution.SyntaxTree.Statements
{
    internal sealed class Navigation : IStatement
    {
        private IToken firstToken;
        /// <summary>
        /// Filled with an empty list by the constructor, and the setter is private, so callers add
        /// parameters to this list rather than replacing it.
        /// </summary>
        private List<IExpression> parameters;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Navigation(IToken token)
        {
            Parameters = new List<IExpression>();
            FirstToken = token;
        }

        /// <summary>
        /// El token donde comienza la sentencia.
        /// </summary>
        public IToken FirstToken
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return firstToken;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                firstToken = value;
            }
        }

        /// <summary>
        /// La lista de parámetros.
        /// </summary>
        public List<IExpression> Parameters
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return parameters;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set
            {
                parameters = value;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            // Only a bare SingleIdentifier is checked for the "@" prefix: for parameters such as
            // @report and x, BuildCall moves both into the call, while a first parameter given as
            // any other expression kind falls through to the checks below.
            if (Parameters[0] is SingleIdentifier si && si.Identifier.StartsWith("@"))
            {
                var c = BuildCall();
                var nC = new NavigateCompiler(context, c);
                return nC.CompileStatement();
            }
            // Página externa.
            if (Parameters.Count == 1)
            {
                // This runs only on the external path; the context gets the notification before
                // the URL node is returned.
                context.NotifyUnconditionalReturn();
                return new CompiledURL()
                {
                    URL = Parameters[0].CompileExpression(context)
                };
            }
            // Reached when there are two or more parameters and the first is not an "@"
            // identifier; the error is placed at the second parameter's token, the first one that
            // is not allowed.
            context.Errors.Add(Parameters[1].FirstToken, "Redirección interna requiere solo un parámetro, corrija el error.");
            return new CompiledErrorStatement();
        }
        /// <summary>
        /// Wraps this redirect as a call to "Velvizo::CallExecution" with every parameter
        /// passed in its original order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private FunctionCall BuildCall()
        {
            // The call is anchored at the statement's first token, so anything that reports on the
            // call points to the start of the redirect.
            var rt = new FunctionCall(FirstToken)
            {
                Identifier = "Velvizo::CallExecution",
                IsArray = false
            };
            foreach (var c in Parameters)
            {
                // Each parameter expression is added as it stands and in its original order, so
                // the first one (the "@" identifier) becomes the call's first argument.
                rt.Parameters.Add(c);
            }
            return rt;
        }
    }
}
