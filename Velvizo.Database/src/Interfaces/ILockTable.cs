/*
 * Named locks keyed by a string code; TryReadLock returns details through out.
 */
using System;

namespace Velvizo.Database.Interfaces
{
  public interface ILockTable : IDisposable
  {
    ILock TryLock(string lockCode);
    bool TryReadLock(string lockCode, out Velvizo.Database.Operation.LockDetails details);
  }
}
