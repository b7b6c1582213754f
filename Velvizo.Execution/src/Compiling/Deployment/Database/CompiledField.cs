using Velvizo.Extensibility.Operation;
using System;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Compiling.Deployment.Database
{
    /// <summary>
    /// Represents a field of a table.
    /// </summary>
    [Serializable()]
    public sealed class CompiledField
    {
        /// <summary>
        /// Gets or sets the unique identifier of the field.
        /// </summary>
        public int Id { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Gets or sets a value indicating whether the field is autonumber.
        /// </summary>
        public bool Autonumber { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Gets or sets the autonumber start of the field.
        /// </summary>
        public int AutoStart { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Gets or sets the data type of the field.
        /// </summary>
        public DBDataTypes DataType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Gets or sets the maximum length of the field.
        /// </summary>
        public int MaxLen { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }


        /// <summary>
        /// Creates a new field.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public CompiledField()
        {
        }
    }
}
