/*
 * A lock handle whose LockAcquired flag reports whether the attempt succeeded.
 */
using System;

namespace Velvizo.Database.Interfaces
{
  public interface ILock : IDisposable
  {
    void Release();
    bool LockAcquired { get; }
  }
}
