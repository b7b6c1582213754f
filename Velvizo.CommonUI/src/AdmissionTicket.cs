using System.Runtime.CompilerServices;

namespace Velvizo.CommonUI {
  /// <summary>
  /// Validate has an empty body, as 008's ProtectionHelper; NoInlining keeps it a separate call.
  /// </summary>
  public static class AdmissionTicket {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Validate() { }
  }
}
