/*
 * Replaces the stored record of a disabled site or redirect with a new record, possibly under a
 * new key, after checking admin rights, existence, enabled state, key collision and field
 * contents. Execute runs Validate first and turns its error text into a fault. Only after that
 * does it change the shared settings Buckets and save them.
 */
using Velvizo.Standalone.Settings;
using IPlatformNode = Velvizo.ModelerEngine.Node.IPlatformNode;

namespace Velvizo.ModelerEngine.Commands.Host
{
  public sealed class ModifySiteCommand
  {
    private readonly IPlatformNode _platform;
    private readonly VelvizoSettings _settings;
    /// <summary>
    /// _bucket is the record's current key in Buckets; the new key comes from _site.GetPrefix().
    /// </summary>
    private readonly string _bucket;
    private readonly BaseBucket _site;

    public ModifySiteCommand(IPlatformNode platform, VelvizoSettings settings, string name, BaseBucket site)
    {
      _platform = platform;
      _settings = settings;
      _bucket = name;
      _site = site;
    }

    public void Execute()
    {
      string error;
      if (!Validate(out error))
      {
        throw _platform.BuildFaultException(error);
      }
      try
      {
        ExecuteValidated();
      }
      catch
      {
        // Any failure while changing or saving settings is reported with this one fixed message. A
        // fault from ValidateFields for an unknown record type is raised before the try, so it
        // keeps its own message.
        throw _platform.BuildFaultException("Não foi possível incluir o novo domínio na lista de redirecionadores. Reinicie o servidor e tente novamente.");
      }
    }

    private bool Validate(out string error)
    {
      var prefix = _site.GetPrefix();
      if (!_platform.ValidateAdmin(out error))
      {
        return false;
      }
      BaseBucket stored;
      if (!_settings.Buckets.TryGetValue(_bucket, out stored))
      {
        error = "O redirecionador solicitado não pode ser encontrado na lista de links registrados no servidor.";
        return false;
      }
      if (stored.Enabled)
      {
        error = "É necessário desativar este domínio antes de alterar suas propriedades.";
        return false;
      }
      // Keeping the same key skips the collision test, since the record would otherwise match
      // itself.
      if (_bucket != prefix)
      {
        if (_settings.Buckets.ContainsKey(prefix))
        {
          error = "Já existe um redirecionador com este nome cadastrado na lista do servidor.";
          return false;
        }
      }
      if (!ValidateFields(out error))
      {
        return false;
      }
      return true;
    }

    private bool ValidateFields(out string error)
    {
      var site = _site as SiteRecord;
      if (site != null)
      {
        return AddSiteCommand.ValidateNewSiteFields(_platform, site, out error);
      }
      var redirect = _site as RedirectRecord;
      if (redirect != null)
      {
        return AddRedirectCommand.ValidateNewRedirectFields(redirect, out error);
      }
      throw _platform.BuildFaultException("Tipo de bucket desconhecido pelo updater do console.");
    }

    private void ExecuteValidated()
    {
      // Removing before adding lets the new record reuse the old key; Validate has already ruled
      // out a clash with any other key.
      _settings.Buckets.Remove(_bucket);
      _settings.Buckets.Add(_site.GetPrefix(), _site);
      _settings.Save();
    }
  }
}
