/*
 * Reads every certificate in the local machine's default certificate store and returns each one as
 * a CertificateRecord carrying a display name, a thumbprint and the store's name.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Velvizo.Standalone.Settings;

namespace Velvizo.ModelerEngine.Commands.Host
{
    public sealed class ListCertificates
    {
        //============================================================

        public List<CertificateRecord> GetCertificates()
        {
            var result = new List<CertificateRecord>();
            // The X509Store constructor that takes only a location opens the "My" (personal)
            // store.
            using (var store = new X509Store(StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadOnly);
                var enumerator = store.Certificates.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var certificate = enumerator.Current;
                    result.Add(
                        new CertificateRecord
                        {
                            DisplayName = certificate.GetNameInfo(X509NameType.SimpleName, true),
                            Thumbprint = certificate.Thumbprint,
                            StoreName = store.Name
                        }
                    );
                }
            }

            return result;
        }

        //============================================================
    }

    //************************************************************
}
