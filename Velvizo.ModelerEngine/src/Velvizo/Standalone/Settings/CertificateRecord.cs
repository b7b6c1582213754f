/*
 * Serializable reference to a certificate by display name, thumbprint and store name. ToString
 * shows the display name, and Clone makes a separate copy through ObjectSerializer.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using Velvizo.Execution.Persistence;

namespace Velvizo.Standalone.Settings
{
    [DataContract]
    public sealed class CertificateRecord : IExtensibleDataObject
    {
        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string Thumbprint { get; set; }

        [DataMember]
        public string StoreName { get; set; }


        public ExtensionDataObject ExtensionData { get; set; }

        public override string ToString()
        {
            // This can be null, because no member is marked required.
            return DisplayName;
        }

        public CertificateRecord Clone()
        {
            return ObjectSerializer.Clone(this);
        }
    }
}
