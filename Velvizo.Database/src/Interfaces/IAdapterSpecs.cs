/*
 * Feature flags read through IAdapter.Supports, covering login modes, remote hosts, primary key
 * options and connection sharing.
 */
namespace Velvizo.Database.Interfaces
{
  public interface IAdapterSpecs
  {
    bool SupportsIntegrated { get; }
    bool SupportsUserPassword { get; }
    bool SupportsRemoteHost { get; }
    bool CanModifyFieldInPrimaryKey { get; }
    bool SupportsDescendingPrimaryKey { get; }
    bool CanShareConnection { get; }
  }
}
