/*
 * Points to a style in this package or in another one, and builds the href path for it.
 */
using System;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Compiling.Deployment.Blocks
{
    [Serializable]
    public sealed class CompiledStyleReference
    {
        public long StyleId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public bool LocalPackage { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string PackageName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string StyleName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetRootStyleHRef()
        {
            // A local style is addressed by its bare name. Otherwise the path is prefixed with the
            // package: PackageName "Shop" and StyleName "main" give "/db/Shop/main", and a null
            // PackageName gives "/db//main".
            if (LocalPackage)
                return StyleName;
            return "/db/" + PackageName + "/" + StyleName;
        }
    }
}
