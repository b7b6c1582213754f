/*
 * Stops a site by its key, marks its record disabled, and removes HTTPS certificate bindings that
 * no enabled record still uses. The runner dictionary is the caller's own object, so removing the
 * entry here also drops it from the caller's set of active runners. Stop runs its steps in a fixed
 * order: the runner leaves the active set before the database check, and the record is disabled
 * before the binding check. Because of this, neither check counts the site being stopped.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Manager;
using Velvizo.Execution.Node;
using Velvizo.Standalone.Settings;
using IPlatformNode = Velvizo.ModelerEngine.Node.IPlatformNode;

namespace Velvizo.ModelerEngine.Commands.Host
{
  public sealed class StopSite
  {
    private readonly ICertificateManager _config;
    private readonly string _siteName;
    private readonly VelvizoSettings _settings;
    private readonly ConcurrentDictionary<string, Execution.IBucketRunner> _active = new ConcurrentDictionary<string, Execution.IBucketRunner>();
    private BaseBucket _site;

    public StopSite(ICertificateManager config, string siteName, VelvizoSettings settings, ConcurrentDictionary<string, Execution.IBucketRunner> active)
    {
      _config = config;
      _siteName = siteName;
      _settings = settings;
      _active = active;
    }

    public void Stop()
    {
      StopIfRunning();
      MarkAsDisabled();
      DisposeBindingIfNeeded();
    }

    private void StopIfRunning()
    {
      Execution.IBucketRunner runner;
      if (_active.TryRemove(_siteName, out runner))
      {
        runner.StopExecution();
        ReleaseConnectionIfNeeded(runner);
      }
    }

    private void ReleaseConnectionIfNeeded(Execution.IBucketRunner runner)
    {
      var actual = runner as Execution.Runner;
      // For runners whose adapter cannot share connections, the pool for that database is cleared
      // only when no other active runner uses the same adapter type and database name.
      if (actual != null && !actual.EnvironmentAdapter.Supports.CanShareConnection)
      {
        var dbName = actual.DatabaseName;
        if (!DatabaseInUse(actual.AdapterType, dbName))
        {
          ReleaseConnection(actual.EnvironmentAdapter, dbName);
        }
      }
    }

    private bool DatabaseInUse(DatabaseAdapterType type, string dbName)
    {
      foreach (var item in _active.Values)
      {
        var runner = item as Execution.Runner;
        if (runner != null && runner.AdapterType == type && runner.DatabaseName == dbName)
        {
          return true;
        }
      }
      return false;
    }

    private void ReleaseConnection(IAdapter adapter, string dbName)
    {
      adapter.ClearConnectionPool(dbName);
    }

    private void MarkAsDisabled()
    {
      // _site stays null when the key is missing, and GetEndpointBindings then returns an empty
      // array, so no binding is touched.
      if (_settings.Buckets.TryGetValue(_siteName, out _site))
      {
        _site.Enabled = false;
        _settings.Save();
      }
    }

    private void DisposeBindingIfNeeded()
    {
      var bindings = GetEndpointBindings();
      foreach (var binding in bindings)
      {
        DisposeIfNeeded(binding);
      }
    }

    private ICertificateBinding[] GetEndpointBindings()
    {
      if (_site == null)
      {
        return new ICertificateBinding[0];
      }
      var endpoint = CertificateBinder.CreateIpPort(_site.Bucket.Address, _site.Bucket.Port);
      return _config.Query(endpoint);
    }

    private void DisposeIfNeeded(ICertificateBinding binding)
    {
      if (NeedDispose(binding))
      {
        DisposeBinding(binding);
      }
    }

    private bool NeedDispose(ICertificateBinding binding)
    {
      // Only bindings made with the same application id that StartSite passes to CertificateBinder
      // are deleted. The "B" format writes the Guid in lowercase inside braces, matching that
      // literal.
      return binding.AppId.ToString("B") == "{4e8c2a52-713b-4782-b6e3-9bc4154becfe}" && !BindingInUse(binding);
    }

    private bool BindingInUse(ICertificateBinding binding)
    {
      foreach (var bucket in _settings.Buckets.Values)
      {
        // Disabled records do not keep a binding alive, even when they share its address and port.
        if (bucket.Enabled && SameEndPoint(bucket, binding))
        {
          return true;
        }
      }
      return false;
    }

    private bool SameEndPoint(BaseBucket bucket, ICertificateBinding binding)
    {
      return AreEqual(CertificateBinder.CreateIpPort(bucket.Bucket.Address, bucket.Bucket.Port), binding.IpPort);
    }

    public static bool AreEqual(IPEndPoint e1, IPEndPoint e2)
    {
      // Endpoints match on port and address value; IPAddress.Equals compares the address itself,
      // not reference identity.
      return e1.Port == e2.Port && e1.Address.Equals(e2.Address);
    }

    private void DisposeBinding(ICertificateBinding binding)
    {
      _config.Delete(binding.IpPort);
    }
  }
}
