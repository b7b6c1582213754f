/*
 * Asks a remote text resource for the latest release number and compares it with the running
 * assembly's version, filling a response record for the front end. Execute downloads the text,
 * keeps the part before the first '|', and parses it as four dot-separated integers. When that
 * works, the record gets both versions and whether the remote one is newer; a failed request or
 * unparsable text sets a failure message instead. The record should be read after Execute
 * completes.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Velvizo.ModelerEngine.Front;

namespace Velvizo.ModelerEngine.Commands.Transport {
    public sealed class CheckUpdates : IAsyncCommand {
        #region static members

        /// <summary>
        /// One static client shared by every instance and call, so repeated checks reuse it.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient();

        #endregion

        public async Task Execute () {
            // The address is outside this machine; the appSettings key "UpdateCheckAddress"
            // replaces it.
            await Execute(System.Configuration.ConfigurationManager.AppSettings["UpdateCheckAddress"] ?? @"https://www.velvizo.co.uk/version.txt");
        }

        internal async Task Execute (string address) {
            var (success, latest) = await DownloadLatest(address);

            if (success) {
                var current = CheckUpdates.GetCurrentVersion();
                this.Response.Current = current.ToString();
                this.Response.Success = true;
                this.Response.NewVersionAvailable = latest > current;
                this.Response.NewVersionName = latest.ToString();
            }
            else {
                this.Response.Success = false;
                this.Response.UserErrorMessage = Resources.SoftwareUpdateCheckFailed;
            }
        }

        internal static async Task<(bool ok, Version latest)> DownloadLatest (string address) {
            var text = await DownloadTextCatch(address);

            if (!String.IsNullOrEmpty(text)) {
                var items = text.Split('|');

                if (items.Length > 0 && CheckUpdates.ParseVersion(items[0], out var version)) {
                    return (true, version);
                }
            }

            return (false, null);
        }

        internal static async Task<string> DownloadTextCatch (string address) {
            try {
                return await CheckUpdates.DownloadText(address);
            }
            catch (HttpRequestException) {
                return "";
            }
        }

        private static async Task<string> DownloadText (string address) {
            var text = await CheckUpdates._client.GetStringAsync(address);

            return text;
        }

        internal static bool ParseVersion (string text, out Version version) {
            var items = text.Split('.');
            if (items.Length >= 4 && Int32.TryParse(items[0], out int major) && Int32.TryParse(items[1], out int minor) && Int32.TryParse(items[2], out int build) && Int32.TryParse(items[3], out int revision)) {
                version = new Version(major, minor, build, revision);
                return true;
            }
            else {
                version = null;
                return false;
            }
        }

        public static Version GetCurrentVersion () {
            var version = typeof(CheckUpdates).Assembly.GetName().Version;

            return version;
        }

        public ResponseRecord Response { get; } = new ResponseRecord();

        /// <summary>
        /// Returns the same record instance that Execute fills.
        /// </summary>
        public IResponse GetResponse () {
            return this.Response;
        }

        #region nested types

        public sealed class ResponseRecord : IResponse {
            public bool Success { get; set; }

            public string UserErrorMessage { get; set; }

            public bool NewVersionAvailable { get; set; }

            public string NewVersionName { get; set; }

            public string Current { get; set; }
        }

        #endregion
    }
}
