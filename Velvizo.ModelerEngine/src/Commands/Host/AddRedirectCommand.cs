/*
 * Validates a new redirect entry and stores it in the settings' bucket dictionary under the
 * redirect's prefix key. Execute runs Validate first: the platform's admin check, then a
 * duplicate-key check, then the field checks. The first failing message is thrown as a platform
 * fault exception. Only after validation does ExecuteValidated add the record, disabled, and save
 * the settings. Any exception raised while adding or saving is replaced by a fixed "Failed to add
 * redirect" fault, so the caller never sees the underlying exception.
 */
using System;
using Velvizo.Standalone.Settings;
using Velvizo.ModelerEngine.Node;

namespace Velvizo.ModelerEngine.Commands.Host
{
    /// <summary>
    /// Adds a new redirect to settings.
    /// </summary>
    public sealed class AddRedirectCommand
    {
        //============================================================

        readonly IPlatformNode _platform;
        readonly VelvizoSettings _settings;
        readonly RedirectRecord _redirect;

        //============================================================

        public AddRedirectCommand(IPlatformNode platform, VelvizoSettings settings, RedirectRecord redirect)
        {
            _platform = platform;
            _settings = settings;
            _redirect = redirect;
        }

        //============================================================

        public void Execute()
        {
            // Validation runs outside the try block, so its specific message reaches the caller
            // instead of being replaced by the generic failure text.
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
                throw _platform.BuildFaultException("Failed to add redirect");
            }
        }

        //------------------------------------------------------------

        bool Validate(out string error)
        {
            if (!_platform.ValidateAdmin(out error)) { return false; }

            // The key is whatever GetPrefix returns, the same key ExecuteValidated adds under, so
            // two redirects with equal prefixes cannot coexist.
            if (_settings.Buckets.ContainsKey(_redirect.GetPrefix()))
            {
                error = "Key already exist in settings";
                return false;
            }

            // The field checks are an internal static method so other code can apply the same
            // rules to a redirect without running the whole command.
            if (!ValidateNewRedirectFields(_redirect, out error)) { return false; }

            error = "";
            return true;
        }

        //------------------------------------------------------------

        internal static bool ValidateNewRedirectFields(RedirectRecord redirect, out string error)
        {
            // The checks run in order and stop at the first failure, so only one message is
            // reported even if several fields are bad.
            if (redirect.Bucket.Port <= 0)
            {
                error = "Port is not valid";
                return false;
            }

            if (string.IsNullOrWhiteSpace(redirect.Target))
            {
                error = "Target path is empty";
                return false;
            }

            // A target of "/" passes both this check and the emptiness check, while "/app" fails
            // here.
            if (!redirect.Target.EndsWith("/"))
            {
                error = "Target path must end with a slash";
                return false;
            }

            error = "";
            return true;
        }

        //------------------------------------------------------------

        void ExecuteValidated()
        {
            // The redirect is always stored disabled, whatever Enabled held on the incoming
            // record.
            _redirect.Enabled = false;
            _settings.Buckets.Add(_redirect.GetPrefix(), _redirect);
            _settings.Save();
        }

        //============================================================
    }

    //************************************************************
}
