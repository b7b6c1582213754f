using System;

namespace Velvizo.Execution.Compiling.Deployment.Common {
    /// <summary>
    /// Represents a variable for compiling and later executing a program.
    /// </summary>
    [Serializable]
    internal sealed class VariableReference {
        /// <summary>
        /// Gets or sets the identifier of the variable.
        /// </summary>
        /// <value>The identifier of the variable.</value>
        public int VariableId { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="VariableReference" /> is local.
        /// </summary>
        /// <value><c>true</c> if local; otherwise, <c>false</c>.</value>
        public bool Local { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VariableReference" /> class.
        /// </summary>
        /// <param name="variableId">The variable identifier.</param>
        /// <param name="local">if set to <c>true</c> [local].</param>
        public VariableReference(int variableId, bool local) {
            // Id and scope must match how the context holds arrays; the same id can name a
            // different array once local is flipped.
            VariableId = variableId;
            Local = local;
        }
        /// <summary>
        /// Gets the tree array represented by this variable reference.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>An <see cref="Extensibility.Interfaces.ITreeArray" />.</returns>
        public Extensibility.Interfaces.ITreeArray GetArray(Running.IExecutionContext context) {
            // The context resolves the array at run time, so this reference carries only the id
            // and scope, not the data.
            return context.GetPrepareArray(VariableId, Local);
        }
    }
}
