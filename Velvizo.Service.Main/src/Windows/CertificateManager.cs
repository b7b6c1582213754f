using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Velvizo.Execution.Node;

namespace Velvizo.Windows
{
    /// <summary>
    /// HTTPS bindings the way Mono's HttpListener reads them: the certificate and its private key
    /// as &lt;port&gt;.cer and &lt;port&gt;.pvk under ~/.config/.mono/httplistener (the port alone
    /// names the binding); the owner's app id is kept beside them in &lt;port&gt;.appid.
    /// </summary>
    sealed class CertificateManager : ICertificateManager
    {
        static string Folder => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), ".mono", "httplistener");

        static string FileName(IPEndPoint ipPort, string extension) => Path.Combine(Folder, ipPort.Port + extension);

        public ICertificateBinding[] Query(IPEndPoint ipPort)
        {
            if (!File.Exists(FileName(ipPort, ".cer")))
            {
                return new ICertificateBinding[0];
            }
            string thumbprint = new X509Certificate2(FileName(ipPort, ".cer")).Thumbprint;
            string appId = FileName(ipPort, ".appid");
            return new ICertificateBinding[] { new CertificateBinding(thumbprint, null, ipPort, File.Exists(appId) ? Guid.Parse(File.ReadAllText(appId)) : Guid.Empty) };
        }

        public void Delete(IPEndPoint ipPort)
        {
            foreach (string extension in new[] { ".cer", ".pvk", ".appid" })
            {
                File.Delete(FileName(ipPort, extension));
            }
        }

        public ICertificateBinding CreateBinding(string thumbprint, string storeName, IPEndPoint ipPort, Guid appId)
        {
            return new CertificateBinding(thumbprint, storeName, ipPort, appId);
        }

        /// <summary>
        /// Copies the certificate of the local machine's store, and its private key, to the files.
        /// </summary>
        public bool Bind(ICertificateBinding binding)
        {
            var request = (CertificateBinding)binding;
            using (var store = new X509Store(request.StoreName, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadOnly);
                var found = store.Certificates.Find(X509FindType.FindByThumbprint, request.Thumbprint, false);
                if (found.Count == 0 || !found[0].HasPrivateKey)
                {
                    return false;
                }
                Directory.CreateDirectory(Folder);
                File.WriteAllBytes(FileName(request.IpPort, ".cer"), found[0].RawData);
                File.WriteAllBytes(FileName(request.IpPort, ".pvk"), ToPvk(((RSACryptoServiceProvider)found[0].PrivateKey).ExportCspBlob(true)));
                File.WriteAllText(FileName(request.IpPort, ".appid"), request.AppId.ToString("B"));
                return true;
            }
        }

        /// <summary>
        /// PVK: magic, reserved, key type (exchange), not encrypted, no salt, the blob's length,
        /// then the private key blob.
        /// </summary>
        static byte[] ToPvk(byte[] blob)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            foreach (uint value in new uint[] { 0xB0B5F11E, 0, 1, 0, 0, (uint)blob.Length })
            {
                writer.Write(value);
            }
            writer.Write(blob);
            return stream.ToArray();
        }
    }

    sealed class CertificateBinding : ICertificateBinding
    {
        public CertificateBinding(string thumbprint, string storeName, IPEndPoint ipPort, Guid appId)
        {
            Thumbprint = thumbprint;
            StoreName = storeName;
            IpPort = ipPort;
            AppId = appId;
        }

        public Guid AppId { get; }
        public IPEndPoint IpPort { get; }
        // Mono's listener does not check revocation either way.
        public bool DoNotVerifyCertificateRevocation { get; set; }
        public string Thumbprint { get; }
        public string StoreName { get; }
    }
}
