/*
 * Validates a new site entry and stores it in the settings' bucket dictionary under the site's
 * prefix key. Execute calls Validate, which runs the platform's admin check, a duplicate-key check
 * and the field checks in that order, and the first failing message is thrown as a platform fault
 * exception. Only then does ExecuteValidated add the record, disabled, and save the settings. Any
 * exception while adding or saving becomes a fixed "Failed to add site" fault, discarding the
 * original exception.
 */
using System;
using Velvizo.Standalone.Settings;
using Velvizo.ModelerEngine.Node;

namespace Velvizo.ModelerEngine.Commands.Host
{
    /// <summary>
    /// Adds a new site to settings.
    /// </summary>
    public sealed class AddSiteCommand
    {
        //============================================================

        readonly IPlatformNode _platform;
        readonly VelvizoSettings _settings;
        readonly SiteRecord _site;

        //============================================================

        public AddSiteCommand(IPlatformNode platform, VelvizoSettings settings, SiteRecord site)
        {
            _platform = platform;
            _settings = settings;
            _site = site;
        }

        //============================================================

        public void Execute()
        {
            // Validation failures throw with their own message; only failures inside
            // ExecuteValidated are mapped to the generic text.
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
                throw _platform.BuildFaultException("Failed to add site");
            }
        }

        //------------------------------------------------------------

        bool Validate(out string error)
        {
            if (!_platform.ValidateAdmin(out error)) { return false; }

            // Sites and redirects share the same Buckets dictionary, so this also rejects a site
            // whose prefix equals an existing redirect's key.
            if (_settings.Buckets.ContainsKey(_site.GetPrefix()))
            {
                error = "Key already exist in settings";
                return false;
            }

            // The platform node is passed along because whether a host is required is decided by
            // the site together with the node.
            if (!ValidateNewSiteFields(_platform, _site, out error)) { return false; }

            error = "";
            return true;
        }

        //------------------------------------------------------------

        internal static bool ValidateNewSiteFields(IPlatformNode node, SiteRecord site, out string error)
        {
            // The checks stop at the first failure, so a site with several missing fields reports
            // only the earliest one in this order.
            if (site.Bucket.Port <= 0)
            {
                error = "Port is not valid";
                return false;
            }

            // The host is checked only when IsHostNeeded returns true; otherwise an empty host is
            // accepted.
            if (site.IsHostNeeded(node) && string.IsNullOrWhiteSpace(site.Environment.Host))
            {
                error = "Server is not set";
                return false;
            }

            if (string.IsNullOrWhiteSpace(site.Environment.DatabaseName))
            {
                error = "Database is not set";
                return false;
            }

            // MainForm is null-checked before its package and object names are read, which keeps
            // the next two checks from dereferencing null.
            if (site.MainForm == null)
            {
                error = "Main form is not set";
                return false;
            }

            if (string.IsNullOrWhiteSpace(site.MainForm.PackageName))
            {
                error = "Package name is not set";
                return false;
            }

            if (string.IsNullOrWhiteSpace(site.MainForm.ObjectName))
            {
                error = "Object name is not set";
                return false;
            }

            error = "";
            return true;
        }

        //------------------------------------------------------------

        void ExecuteValidated()
        {
            // A new site is always stored disabled; DeleteSiteCommand refuses to remove a bucket
            // while Enabled is true.
            _site.Enabled = false;
            _settings.Buckets.Add(_site.GetPrefix(), _site);
            _settings.Save();
        }

        //============================================================
    }

    //************************************************************
}
