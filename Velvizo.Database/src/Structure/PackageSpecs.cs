/*
 * Holds a package's id and name and compares two packages by both values.
 */
using System.Runtime.CompilerServices;

namespace Velvizo.Database.Structure
{
    public sealed class PackageSpecs : IPackageSpecs
    {
        public long PackageId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string PackageName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Both values must match; names use ordinal string ==, so two null names count as equal.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsEqualTo(IPackageSpecs other)
        {
            return PackageId == other.PackageId && PackageName == other.PackageName;
        }
    }
}
