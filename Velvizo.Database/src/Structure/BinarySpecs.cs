/*
 * Holds one compiled unit's ids, name, compile type and bytecode, and can produce a separate
 * duplicate of itself through GetCopy.
 */
using System;
using System.Runtime.CompilerServices;

namespace Velvizo.Database.Structure
{
  public sealed class BinarySpecs
  {
    public long CompiledId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    public long PackageId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    public string CompiledName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    public int CompileType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    public byte[] Bytecode { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public BinarySpecs GetCopy()
    {
      // The copy shares the name string but gets its own byte array of the same length, so writing
      // bytes into the copy leaves this instance unchanged. Bytecode.Length is read here, so
      // GetCopy throws when Bytecode is null.
      var specs = new BinarySpecs
      {
        CompiledId = CompiledId,
        PackageId = PackageId,
        CompiledName = CompiledName,
        CompileType = CompileType,
        Bytecode = new byte[Bytecode.Length]
      };

      Buffer.BlockCopy(Bytecode, 0, specs.Bytecode, 0, Bytecode.Length);

      return specs;
    }
  }
}
