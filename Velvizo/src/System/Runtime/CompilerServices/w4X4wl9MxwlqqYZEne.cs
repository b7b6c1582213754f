/*
 * Declares an attribute whose constructor calls ProtectionHelper.Initialize. That method, the
 * helper's constructors and its static constructor all have empty bodies, so building the
 * attribute runs no further logic.
 */
using System;
using System.Runtime.CompilerServices;
/// <summary>
/// NoInlining keeps each of these empty methods as a separate call that the JIT does not fold into
/// its caller.
/// </summary>
internal class ProtectionHelper { private static bool initialized;[MethodImpl(MethodImplOptions.NoInlining)]internal static void Initialize() { }[MethodImpl(MethodImplOptions.NoInlining)] public ProtectionHelper() { }[MethodImpl(MethodImplOptions.NoInlining)] static ProtectionHelper() { } }
namespace System.Runtime.CompilerServices { public sealed class SuppressIldasmAttribute : Attribute { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public SuppressIldasmAttribute() { ProtectionHelper.Initialize(); } } }
