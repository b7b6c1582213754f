using System;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Compiling.Deployment.Database
{
    /// <summary>
    /// Represents a relation between tables.
    /// </summary>
    [Serializable()]
    public sealed class CompiledForeignKey
    {
        /// <summary>
        /// The id of the foreign key.
        /// </summary>
        public int ForeignKeyId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// The id of the associated table (foreign).
        /// </summary>
        public long ForeignTableId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }


        /// <summary>
        /// Creates a new foreign key.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public CompiledForeignKey()
        {
        }
    }
}
