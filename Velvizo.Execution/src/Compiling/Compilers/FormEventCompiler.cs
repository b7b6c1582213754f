/*
 * Compiles a form event handler after checking its name and parameter list against the events a
 * form supports. onNext and onLoad must take no parameters, and onParentNext must take exactly
 * one, passed by reference. Any other name is reported as an unknown form event and then compiled
 * as a parameterless event, so its body is still compiled. Parameter problems are only recorded as
 * errors, and every path ends by compiling the function through EventCompiler.
 */
using System;
using System.Runtime.CompilerServices;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Blocks;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
namespace Velvizo.Execution.Compiling.Compilers
{
    internal sealed class FormEventCompiler : IEventCompiler
    {
        private readonly ModuleCompileContext _context;
        private readonly Event _event;
        private readonly string _eventName;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FormEventCompiler(ModuleCompileContext context, Event formEvent)
        {
            _context = context;
            _event = formEvent;
            _eventName = formEvent.FunctionBody.Identifier;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CompiledEvent Compile()
        {
            // The string switch is case-sensitive, so onload falls through to the unknown-event
            // error.
            switch (_eventName)
            {
                case "onNext":
                case "onLoad":
                    return CompileNoParameters();
                case "onParentNext":
                    return CompileOnParentMessage();
            }

            _context.Errors.Add(_event.FunctionBody.TokenName, Resources.UnknownFormEvent);
            return CompileNoParameters();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private CompiledEvent CompileNoParameters()
        {
            if (_event.Parameters.Count != 0)
            {
                // The mismatch is reported at the first parameter's token, with 0 expected and the
                // actual count. For two parameters, that means expected 0 and found 2.
                _context.Errors.AddParameterCountMismatch(_event.Parameters[0].TokenName, 0, _event.Parameters.Count);
            }

            return CompileEvent();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private CompiledEvent CompileEvent()
        {
            return new CompiledEvent
            {
                Function = EventCompiler.GetCompiledFunction(_context, _event),
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private CompiledEvent CompileOnParentMessage()
        {
            // The count error is placed at the event's first token, while the sense check looks at
            // parameter 0 and requires it to be ref.
            CompileTools.CheckParameterCount(_context, _event.FirstToken, 1, _event.Parameters.Count);
            CompileTools.CheckEventParameterSense(_context, _event, 0, ParameterSense.ParameterRef);
            return CompileEvent();
        }
    }
}
