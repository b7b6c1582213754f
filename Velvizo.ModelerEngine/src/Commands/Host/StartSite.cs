/*
 * Starts one stored site or redirect by its key and returns the runner that serves it. Start looks
 * up the record and binds its HTTPS certificate to the address and port when no matching binding
 * exists. It then branches on the record type: a site record becomes a standalone build request
 * whose runner is launched in the background, and a redirect record gets a Redirector. Only after
 * a successful launch is the record marked enabled and the settings saved. The found record, the
 * build command and the runner are kept in fields between these steps, so the steps depend on this
 * order.
 */
using System;
using Velvizo.Database.Manager;
using Velvizo.Standalone.Settings;
using IPlatformNode = Velvizo.ModelerEngine.Node.IPlatformNode;

namespace Velvizo.ModelerEngine.Commands.Host
{
  public sealed class StartSite
  {
    private readonly IPlatformNode _platform;
    private readonly VelvizoSettings _settings;
    private readonly string _name;
    /// <summary>
    /// _cmd is created by CopyEnvironmentData and replaced on each call, including calls from
    /// TestConnection.
    /// </summary>
    private Commands.Forms.BuildStandaloneRunner _cmd;
    private BaseBucket _bucket;
    private Execution.Runner _runner;

    public StartSite(IPlatformNode platform, VelvizoSettings settings, string siteName)
    {
      _platform = platform;
      _settings = settings;
      _name = siteName;
    }

    public Execution.IBucketRunner Start()
    {
      _bucket = FindSite();
      BindPortIfNeeded();
      var site = _bucket as SiteRecord;
      if (site != null)
      {
        return StartSiteRecord(site);
      }
      var redirect = _bucket as RedirectRecord;
      if (redirect != null)
      {
        return StartRedirector(redirect);
      }
      throw _platform.BuildFaultException("Bucket de tipo desconhecido pelo starter do console.");
    }

    private void BindPortIfNeeded()
    {
      if (NeedBind())
      {
        BindPort();
      }
    }

    private bool NeedBind()
    {
      // Binding is needed only for HTTPS records that have a certificate whose thumbprint is not
      // already bound to the address and port.
      return _bucket.Bucket.Protocol == SiteProtocol.Https
        && _bucket.Bucket.Certificate != null
        && !VerifyBinding();
    }

    private bool VerifyBinding()
    {
      var query = new GetBindCertificate(_platform.GetCertificateManager(), _bucket.Bucket.Address, _bucket.Bucket.Port);
      foreach (var cert in query.GetCertificates())
      {
        if (cert.Thumbprint == _bucket.Bucket.Certificate.Thumbprint)
        {
          return true;
        }
      }
      return false;
    }

    private void BindPort()
    {
      var config = _platform.GetCertificateManager();
      var certificate = _bucket.Bucket.Certificate;
      var binder = new CertificateBinder(config, certificate, "{4e8c2a52-713b-4782-b6e3-9bc4154becfe}", _bucket.Bucket.Address, _bucket.Bucket.Port);
      binder.Bind();
      // The binding is checked again by thumbprint, so a Bind call that does not take effect still
      // ends in a fault.
      if (!VerifyBinding())
      {
        var thumb = _bucket.Bucket.Certificate.ToString();
        var com = _bucket.Bucket.Certificate.Thumbprint;
        var port = _bucket.Bucket.Port.ToString();
        var error = string.Format("O certificado {1} ({0}) não pôde ser associado à porta {2} para este site. Verifique se a porta está disponível, se o certificado existe na máquina e se o certificado tem certificação de servidor. Certifique-se também de estar iniciando este servidor com direitos de administrador do computador. Para resolver o problema, ajuste as propriedades das ligações HTTPS deste site no console.", com, thumb, port);
        throw _platform.BuildFaultException(error);
      }
    }

    private Execution.IBucketRunner StartSiteRecord(SiteRecord site)
    {
      // The request must be filled before the build, and the runner must exist before Launch reads
      // it.
      CopyHeaderData(site);
      ExecuteBuildRunner();
      Launch();
      SaveSettings();
      return _runner;
    }

    private Execution.IBucketRunner StartRedirector(RedirectRecord redirect)
    {
      var runner = new Execution.Redirector(_platform, _bucket.GetPrefix(), redirect.Target);
      runner.Launch();
      SaveSettings();
      return runner;
    }

    private void CopyHeaderData(SiteRecord site)
    {
      CopyEnvironmentData(site);
      _cmd.Request.Prefix = _bucket.GetPrefix();
    }

    private void CopyEnvironmentData(SiteRecord site)
    {
      _cmd = Front.Factory.BuildStandaloneRunner(_platform);
      _cmd.Request.Environment.AdapterType = site.Environment.ServerType;
      _cmd.Request.Environment.DatabaseName = site.Environment.DatabaseName;
      _cmd.Request.Environment.ServerHost = BuildHost(site);
      _cmd.Request.Environment.Integrated = site.Credentials.Authenticated;
      _cmd.Request.Environment.UserName = site.Credentials.User;
      _cmd.Request.Environment.Password = site.Credentials.Password;
      _cmd.Request.PackageName = site.MainForm.PackageName;
      _cmd.Request.FormName = site.MainForm.ObjectName;
    }

    /// <summary>
    /// With Host "db01" and InstanceName "SQLEXPRESS" the result is db01\SQLEXPRESS; a null, empty
    /// or whitespace instance name leaves the host unchanged.
    /// </summary>
    private string BuildHost(SiteRecord site)
    {
      if (string.IsNullOrWhiteSpace(site.Environment.InstanceName))
      {
        return site.Environment.Host;
      }
      return site.Environment.Host + @"\" + site.Environment.InstanceName;
    }

    private void ExecuteBuildRunner()
    {
      Front.Factory.ExecuteAndCatch(_cmd);
      if (!_cmd.Response.Success)
      {
        // A failed build surfaces as a fault carrying the response's user message, and _runner
        // stays unset.
        throw _platform.BuildFaultException(_cmd.Response.UserErrorMessage);
      }
      _runner = _cmd.Response.Runner;
    }

    private BaseBucket FindSite()
    {
      BaseBucket site;
      if (!_settings.Buckets.TryGetValue(_name, out site))
      {
        var error = string.Format("O site '{0}' não pode ser encontrado na lista de sites definida.", _name);
        throw _platform.BuildFaultException(error);
      }
      return site;
    }

    private void Launch()
    {
      _runner.LaunchBackground();
      // The launcher catches its failures; the runner reports them.
      if (_runner.ErrorFound)
      {
        // The runner is disposed before the fault is raised, so a failed launch leaves no runner
        // behind and the record stays disabled.
        _runner.Dispose();
        throw _platform.BuildFaultException(_runner.ErrorMessage);
      }
    }

    private void SaveSettings()
    {
      // Enabled is set only here, after a successful launch; ModifySiteCommand refuses to change
      // records while they are enabled.
      _bucket.Enabled = true;
      _settings.Save();
    }

    /// <summary>
    /// Builds a fresh request from the given record and tests its database connection without
    /// building or launching a runner; Start does not need to run first.
    /// </summary>
    public bool TestConnection(SiteRecord site, out string error)
    {
      CopyEnvironmentData(site);
      return _cmd.TestConnection(out error);
    }
  }
}
