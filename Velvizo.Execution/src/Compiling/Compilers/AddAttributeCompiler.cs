/*
 * Turns a one-argument add-attribute call into a runtime AddAttribute statement. The constructor
 * keeps the shared compiler parameters. Compile reads two things from them: the target element's
 * id, and the call's only argument, compiled as an expression in the same context.
 */
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.SyntaxTree.Interfaces;
using System;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Compiling.Compilers
{
    internal sealed class AddAttributeCompiler : IStatementCompiler, IMethodCompiler
    {
        private readonly MethodCompiler.CompilerParameters _param;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AddAttributeCompiler(MethodCompiler.CompilerParameters parameters)
        {
            this._param = parameters;
        }

        public int MinParameters { [MethodImpl(MethodImplOptions.NoInlining)] get { return 1; } }

        public int MaxParameters { [MethodImpl(MethodImplOptions.NoInlining)] get { return 1; } }

        public bool AcceptsElementType { [MethodImpl(MethodImplOptions.NoInlining)] get { return true; } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ICompiledStatement Compile()
        {
            // Parameters[0] is read without a bounds check, so this relies on the call already
            // having the single argument that MinParameters and MaxParameters allow.
            return new Deployment.Methods.AddAttribute()
            {
                ElementId = _param.Identifier.ElementId,
                Attribute = _param.Call.Parameters[0].CompileExpression(_param.Context)
            };
        }
    }
}
