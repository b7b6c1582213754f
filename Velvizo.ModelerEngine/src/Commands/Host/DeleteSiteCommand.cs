/*
 * Removes a site entry from the settings' bucket dictionary and saves the settings. Execute first
 * runs Validate: the platform's admin check, then a check that the key exists, then a refusal when
 * the entry is enabled. Any failing message is thrown as a platform fault exception. Errors during
 * removal or saving are replaced by a fixed "Failed to delete site" fault.
 */
using System.Collections.Generic;
using System.Linq;
using Velvizo.Standalone.Settings;
using Velvizo.ModelerEngine.Node;

namespace Velvizo.ModelerEngine.Commands.Host
{
    /// <summary>
    /// Deletes a site from settings.
    /// </summary>
    public sealed class DeleteSiteCommand
    {
        //============================================================

        readonly IPlatformNode _platform;
        readonly VelvizoSettings _settings;
        /// <summary>
        /// Used directly as the dictionary key, so callers must pass the same prefix string the add
        /// commands stored the entry under.
        /// </summary>
        readonly string _name;

        //============================================================

        public DeleteSiteCommand(IPlatformNode platform, VelvizoSettings settings, string name)
        {
            _platform = platform;
            _settings = settings;
            _name = name;
        }

        //============================================================

        public void Execute()
        {
            if (!Validate(out string e))
            {
                throw _platform.BuildFaultException(e);
            }

            try
            {
                ExecuteValidated();
            }
            catch
            {
                throw _platform.BuildFaultException("Failed to delete site");
            }
        }

        //------------------------------------------------------------

        bool Validate(out string error)
        {
            if (!_platform.ValidateAdmin(out error)) { return false; }

            // The entry is fetched here because its Enabled flag is needed for the next check.
            if (!_settings.Buckets.TryGetValue(_name, out var bucket))
            {
                error = "Key does not exist in settings";
                return false;
            }

            // An enabled entry must be disabled before it can be deleted.
            if (bucket.Enabled)
            {
                error = "Cannot delete site in execution";
                return false;
            }

            error = "";
            return true;
        }

        //------------------------------------------------------------

        void ExecuteValidated()
        {
            // Remove needs no existence check here because Validate has already confirmed the key.
            _settings.Buckets.Remove(_name);
            _settings.Save();
        }

        //============================================================
    }

    //************************************************************
}
