/*
 * Lists the certificates currently bound to an IP endpoint. GetCertificates asks the certificate
 * manager for the bindings on the endpoint built from the configured address and port. Each
 * binding is then matched by thumbprint against the certificates that ListCertificates reads from
 * the local machine store. Bindings whose certificate is not found in that store are left out of
 * the result. The static address parser is also used by CertificateBinder, so both classes turn
 * the same address string into the same endpoint.
 */
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Velvizo.Execution.Node;
using Velvizo.Standalone.Settings;

namespace Velvizo.ModelerEngine.Commands.Host
{
    public sealed class GetBindCertificate
    {
        //============================================================

        readonly ICertificateManager _config;
        readonly string _address;
        readonly int _port;

        //============================================================

        public GetBindCertificate(ICertificateManager config, string address, int port)
        {
            _config = config;
            _address = address;
            _port = port;
        }

        //============================================================

        public List<CertificateRecord> GetCertificates()
        {
            var result = new List<CertificateRecord>();
            IPEndPoint endPoint = CreateEndPoint();
            // The result can be empty either because nothing is bound or because none of the bound
            // thumbprints appears in the store.
            foreach (ICertificateBinding binding in _config.Query(endPoint))
            {
                if (FindCertificate(binding, out CertificateRecord record))
                {
                    result.Add(record);
                }
            }

            return result;
        }

        //------------------------------------------------------------

        IPEndPoint CreateEndPoint()
        {
            return new IPEndPoint(CreateIPAddress(_address), _port);
        }

        //------------------------------------------------------------

        internal static IPAddress CreateIPAddress(string address)
        {
            // Any string IPAddress.TryParse accepts is used as is, whether IPv4 or IPv6.
            if (IPAddress.TryParse(address, out var parsed))
            {
                return parsed;
            }

            // Text that is not an IP address, including null or empty input, falls back to the
            // IPv4 any-address 0.0.0.0.
            return IPAddress.Parse("0.0.0.0");
        }

        //------------------------------------------------------------

        bool FindCertificate(ICertificateBinding binding, out CertificateRecord record)
        {
            var lister = new ListCertificates();
            // The store is read again for each binding, and the first certificate with a matching
            // thumbprint wins.
            foreach (CertificateRecord candidate in lister.GetCertificates())
            {
                if (Match(candidate, binding))
                {
                    record = candidate;
                    return true;
                }
            }

            record = null;
            return false;
        }

        //------------------------------------------------------------

        bool Match(CertificateRecord certificate, ICertificateBinding binding)
        {
            // Plain string equality, so thumbprints that differ only in letter case or spacing do
            // not match.
            return binding.Thumbprint == certificate.Thumbprint;
        }

        //============================================================
    }

    //************************************************************
}
