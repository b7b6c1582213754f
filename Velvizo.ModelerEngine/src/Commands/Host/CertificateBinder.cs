/*
 * Binds or unbinds a certificate to an IP endpoint through an ICertificateManager. The
 * certificate, application GUID string, address and port are fixed at construction. Bind builds a
 * binding from the certificate's thumbprint and store name and hands it to the manager. Unbind
 * deletes whatever binding the manager holds for the same endpoint.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Velvizo.Execution.Node;
using Velvizo.Standalone.Settings;

namespace Velvizo.ModelerEngine.Commands.Host
{
    public sealed class CertificateBinder
    {
        //============================================================

        readonly ICertificateManager _config;
        readonly CertificateRecord _certificate;
        readonly string _guid;
        readonly string _address;
        readonly int _port;

        //============================================================

        public CertificateBinder(ICertificateManager config, CertificateRecord certificate, string guid, string address, int port)
        {
            _config = config;
            _certificate = certificate;
            _guid = guid;
            _address = address;
            _port = port;
        }

        //============================================================

        public bool Bind()
        {
            IPEndPoint endPoint = CreateIpPort(_address, _port);
            // Guid.Parse throws a FormatException for a malformed GUID string, which happens
            // before any binding is created.
            Guid appId = Guid.Parse(_guid);

            ICertificateBinding binding = _config.CreateBinding(_certificate.Thumbprint, _certificate.StoreName, endPoint, appId);
            // Revocation checking is switched off on every binding this class creates.
            binding.DoNotVerifyCertificateRevocation = true;
            // The manager's boolean result is returned unchanged; no exception is raised here when
            // it reports failure.
            return _config.Bind(binding);
        }

        //------------------------------------------------------------

        internal static IPEndPoint CreateIpPort(string address, int port)
        {
            return new IPEndPoint(GetBindCertificate.CreateIPAddress(address), port);
        }

        //------------------------------------------------------------

        public void Unbind()
        {
            IPEndPoint endPoint = CreateIpPort(_address, _port);
            // Only the endpoint identifies what to delete, so the stored certificate and GUID play
            // no part in unbinding.
            _config.Delete(endPoint);
        }

        //============================================================
    }

    //************************************************************
}
