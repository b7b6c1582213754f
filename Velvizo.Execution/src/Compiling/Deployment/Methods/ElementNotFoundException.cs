/*
 * Defines the exception raised when a named element cannot be found, with a localized message
 * built from the Messages.ElementNotFoundException format and the caller's description.
 */
using System;
using Velvizo.Execution.Globalization;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
    /// <summary>
    /// Represents the error that occurs when an element is not found.
    /// </summary>
    [Serializable]
    public sealed class
    ElementNotFoundException : ArgumentException
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ElementNotFoundException(string elementDescription) : base(GetMessage(elementDescription)) { }

        /// <summary>
        /// A static helper is needed because the message has to exist before the base
        /// ArgumentException constructor runs; the description fills the format's placeholder.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static string
        GetMessage(string
        elementDescription) => string.Format(Messages.ElementNotFoundException, elementDescription);
    }
}
