using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Compiling.Deployment.Database
{
    /// <summary>
    /// Represents the compiled metadata for the primary key of a table.
    /// </summary>
    [Serializable()]
    public sealed class CompiledPrimaryKey
    {
        /// <summary>
        /// The position of the fields.
        /// </summary>
        public List<int> Positions { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }


        /// <summary>
        /// Adds a field to the positions of the primary key.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void RegisterPosition(int fieldId)
        {
            // Positions keep registration order and duplicates are not rejected, so registering
            // the same field twice lists it twice in the key.
            Positions.Add(fieldId);
        }
        /// <summary>
        /// Creates a new primary key with no positions.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public CompiledPrimaryKey()
        {
            // The list starts empty so RegisterPosition can append without a null check.
            Positions = new List<int>();
        }
    }
}
