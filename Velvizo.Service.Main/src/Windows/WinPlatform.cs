using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceModel;
using System.Text;
using Microsoft.Win32;
using Velvizo.Execution.Node;
using Velvizo.ModelerEngine.Node;
using Velvizo.Windows.Host;
using Velvizo.Windows.Server;

namespace Velvizo.Windows
{
    /// <summary>
    /// The platform of the service and of the modeler engine on this machine: HTTP servers over
    /// HttpListener, the host proxy, the event log and the local account. The registry and file
    /// access rights are read and set only where the system has them (Windows).
    /// </summary>
    public sealed class WinPlatform : IPlatformNode
    {
        public const string ServiceName = "Nodohost";

        /// <summary>
        /// The address of the host's control endpoint: 127.0.0.1, on the port of the HostPort
        /// setting.
        /// </summary>
        internal static string HostPrefix => "http://127.0.0.1:" + (ConfigurationManager.AppSettings["HostPort"] ?? "8740") + "/";

        static bool IsWindows => System.Environment.OSVersion.Platform == PlatformID.Win32NT;

        public bool HasRegistry => IsWindows;

        public IEventLog EventLogger { get; } = new EventLogger();

        public IHttpServer CreateServer(string prefix)
        {
            return new HttpServer(prefix);
        }

        public IHttpServer CreateRandomPortServer(out string prefix)
        {
            // HttpListener refuses port 0, so a socket picks a free port first.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            prefix = "http://127.0.0.1:" + port + "/";
            return CreateServer(prefix);
        }

        public ICertificateManager GetCertificateManager()
        {
            return new CertificateManager();
        }

        public string GetFullUserName()
        {
            return WindowsIdentity.GetCurrent().Name;
        }

        public IHostProxy CreateHostProxy()
        {
            return new HostProxy(this, HostPrefix);
        }

        public IServiceController CreateServiceController()
        {
            return new NodohostController(ServiceName);
        }

        public Exception BuildFaultException(string error)
        {
            return new FaultException(error);
        }

        /// <summary>
        /// Administrators on Windows; root (the members of group 0) under Mono.
        /// </summary>
        public bool ValidateAdmin(out string error)
        {
            if (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
            {
                error = "";
                return true;
            }
            error = "Administrator rights are required";
            return false;
        }

        /// <summary>
        /// Elsewhere the engine that opens the file runs in this process (embedded Firebird),
        /// so there is nothing to grant.
        /// </summary>
        public void GrantFileAccess(string user, string path)
        {
            if (IsWindows)
            {
                var security = File.GetAccessControl(path);
                security.AddAccessRule(new FileSystemAccessRule(user, FileSystemRights.Modify, AccessControlType.Allow));
                File.SetAccessControl(path, security);
            }
        }

        public IEnumerable<string> GetRegistryValueNames(string key)
        {
            using (var subKey = Registry.LocalMachine.OpenSubKey(key))
            {
                return subKey == null ? new string[0] : subKey.GetValueNames();
            }
        }

        public IEnumerable<string> GetRegistrySubKeys(string key)
        {
            using (var subKey = Registry.LocalMachine.OpenSubKey(key))
            {
                return subKey == null ? new string[0] : subKey.GetSubKeyNames();
            }
        }

        public object GetRegistryValue(string key, string item)
        {
            using (var subKey = Registry.LocalMachine.OpenSubKey(key))
            {
                return subKey?.GetValue(item);
            }
        }

        /// <summary>
        /// The processes that hold the file open, as "name (pid)": those with a link to it under
        /// /proc/&lt;pid&gt;/fd. Systems without /proc give none.
        /// </summary>
        public IEnumerable<string> GetFileProcesses(string path)
        {
            var result = new List<string>();
            if (!Directory.Exists("/proc"))
            {
                return result;
            }
            string full = Path.GetFullPath(path);
            foreach (string folder in Directory.GetDirectories("/proc"))
            {
                try
                {
                    if (int.TryParse(Path.GetFileName(folder), out int pid)
                        && Directory.GetFileSystemEntries(Path.Combine(folder, "fd")).Any(link => ReadLink(link) == full))
                    {
                        result.Add(File.ReadAllText(Path.Combine(folder, "comm")).Trim() + " (" + pid + ")");
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    // The process ended, or its descriptors are not ours to read.
                }
            }
            return result;
        }

        [DllImport("libc", EntryPoint = "readlink")]
        static extern IntPtr NativeReadLink(string path, byte[] buffer, IntPtr size);

        static string ReadLink(string path)
        {
            var buffer = new byte[4096];
            long length = (long)NativeReadLink(path, buffer, (IntPtr)buffer.Length);
            return length < 0 ? null : Encoding.UTF8.GetString(buffer, 0, (int)length);
        }
    }
}
