/*
 * Data holder for one compiled style: its id, its name, two CSS text values and an ETag string,
 * all with public setters and no logic of their own.
 */
using System;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Compiling.Deployment.Blocks
{
    [Serializable]
    public sealed class CompiledStyle
    {
        public long Id { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string Name { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string CssCode { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string CssCodeComponent { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string ETag { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
