using System;
using System.Collections.Generic;
using Velvizo.Extensibility.Operation;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Compilers;
using Velvizo.Execution.Compiling.Main;

namespace Velvizo.Execution.SyntaxTree.Expressions
{
    using Interfaces;
    using Lexing;

    /// <summary>
    /// Represents a call to a function.
    /// </summary>
    internal sealed class FunctionCall : IExpression
    {
        #region Public members
        /// <summary>
        /// Gets or sets the identifier of the function.
        /// </summary>
        public String Identifier { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this function is an
        /// array (function that returns an array) or not.
        /// </summary>
        public Boolean IsArray { get; set; }
        /// <summary>
        /// Gets or sets the parameters of the function.
        /// </summary>
        public List<IExpression> Parameters { get; private set; }
        /// <summary>
        /// Gets or sets the first token of this expression.
        /// </summary>
        public IToken FirstToken { get; set; }
        /// <summary>
        /// Initializes a new instance of FunctionCall.
        /// </summary>
        /// <param name="token">The token holding the name of the function.</param>
        public FunctionCall(IToken token)
        {
            // The parameter list starts empty and is filled by whoever builds the call, since its
            // setter is private.
            Parameters = new List<IExpression>();
            FirstToken = token;
            // The identifier is taken from the token text, so token must not be null.
            Identifier = token.Text;
        }
        /// <summary>
        /// Compiles the local function, as a constant value.
        /// </summary>
        /// <param name="value">The value of the constant.</param>
        /// <returns>True or false.</returns>
        public bool CompileValue(ICompileContext context, out Cell value)
        {
            // Folding a call is done by the constant function compiler, which decides whether the
            // call can yield a constant.
            ConstantFunctionCompiler compiler = new ConstantFunctionCompiler(context, 
                this);
            return compiler.CompileValue(out value);
        }
        /// <summary>
        /// Turns this expression into a string.
        /// </summary>
        /// <returns>The name of the function supplied.</returns>
        public override string ToString()
        {
            // Without a name, the default object text is used instead of an empty call text.
            if (String.IsNullOrEmpty(Identifier))
            {
                return base.ToString();
            }
            else
            {
                return Identifier + "()";
            }
        }
        public ICompiledExpression CompileExpression(ICompileContext context)
        {
            // WITHIN A FUNCTION SCOPE?
            var functionContext = context as FunctionCompileContext;
            // Calls can be compiled to run-time code only inside a function compile context.
            if (functionContext != null)
            {
                FunctionCallCompiler compiler =
                   new FunctionCallCompiler(functionContext, this);
                return compiler.CompileExpression();
            }
            else
            {
                // Outside a function context an error is reported on the call's token, and a
                // literal zero is returned so compilation can carry on with a valid expression.
                context.Errors.Add(FirstToken, "Runtime error 2");
                return new CompiledLiteral((Cell)(int?)0);
            }
        }
        #endregion
    }
}
