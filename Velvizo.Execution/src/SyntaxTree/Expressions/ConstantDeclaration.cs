using System;

namespace Velvizo.Execution.SyntaxTree.Expressions
{
    using System.Diagnostics.CodeAnalysis;
    using Compiling.Compilers;
    using Compiling.Deployment.Statements;
    using Compiling.Main;
    using Extensibility.Operation;
    using Interfaces;
    using Lexing;

    /// <summary>
    /// Represents a constant declaration.
    /// </summary>
#pragma warning disable CA1815 // Override equals and operator equals on value types
    public sealed class ConstantDeclaration : IStatement, INamedElement
#pragma warning restore CA1815 // Override equals and operator equals on value types
    {
        #region Public members
        /// <summary>
        /// Gets or sets a value indicating whether this constant was declared
        /// as published or not.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool", 
            Justification = "Additional public modifier is act as a bool value.")]
        public bool Public { get; set; }
        /// <summary>
        /// Gets or sets the name of this element.
        /// </summary>
        public String Identifier { get; set; }
        /// <summary>
        /// Gets or sets the expression holding the value of this constant declaration.
        /// </summary>
        public IExpression Value { get; set; }
        /// <summary>
        /// Gets or sets the first token of this expression.
        /// </summary>
        public IToken FirstToken { get; set; }
        /// <summary>
        /// Initializes a new instance of ConstantDeclaration.
        /// </summary>
        /// <param name="isPublic">The publicity of this const.</param>
        /// <param name="name">The name of this constant.</param>
        /// <param name="value">The value of this constant.</param>
        public ConstantDeclaration(Boolean isPublic, String name, 
            IExpression value, IToken tokenName)
        {
            // The constructor assigns every property, so a constant is fully described at parse
            // time.
            Public = isPublic;
            Identifier = name;
            Value = value;
            FirstToken = tokenName;
        }
        /// <summary>
        /// Compiles the value expression.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="value">The value.</param>
        /// <returns>True or false.</returns>
        public bool CompileValue(ICompileContext context, out Cell value)
        {
            // Folding a constant declaration is simply folding its value expression; a null Value
            // fails here.
            return Value.CompileValue(context, out value);
        }
        /// <summary>
        /// A constant declaration produces no run-time statement: the compiler records the constant
        /// and null is returned, so callers must accept a null statement.
        /// </summary>
        public ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            FunctionConstantCompiler compiler = 
                new FunctionConstantCompiler(this, context);
            compiler.Compile();
            return null;
        }
        #endregion

    }
}
