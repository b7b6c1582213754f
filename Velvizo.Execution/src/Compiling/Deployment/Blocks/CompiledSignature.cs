/*
 * Describes a procedure signature as its ordered parameter list and a flag for whether it returns
 * a value, and can produce copies of itself.
 */
using Velvizo.Execution.Running;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Compiling.Deployment.Blocks
{
    /// <summary>
    /// Representa una firma de un procedimiento.
    /// </summary>
    [Serializable]
    public sealed class CompiledSignature
    {
        /// <summary>
        /// The setter is private, so the list instance is fixed after construction, and callers
        /// change only its contents.
        /// </summary>
        public List<ISignatureParameter> Parameters { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public bool ReturnsValue { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CompiledSignature()
        {
            this.Parameters = new List<ISignatureParameter>();
        }

        /// <summary>
        /// Builds a new list, so adding or removing parameters on the copy leaves the source
        /// unchanged, but the parameter objects themselves are shared between both signatures.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CompiledSignature(CompiledSignature other)
        {
            this.Parameters = new List<ISignatureParameter>();
            this.ReturnsValue = other.ReturnsValue;
            foreach (ISignatureParameter param in other.Parameters)
                this.Parameters.Add(param);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CompiledSignature GetCopy()
        {
            return new CompiledSignature(this);
        }
    }
}
