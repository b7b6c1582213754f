namespace System.Runtime.CompilerServices
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Use this attribute to shut off decompilation
    /// </summary>
    public sealed class SuppressIldasmAttribute : Attribute
    {
        /// <summary>
        /// The constructor is marked to never be inlined; the attribute itself carries no data or
        /// settings.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SuppressIldasmAttribute()
        {
        }
    }
}
