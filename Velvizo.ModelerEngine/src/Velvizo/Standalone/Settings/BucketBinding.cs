/*
 * Serializable binding of protocol, address, port and optional certificate that the property grid
 * shows as an expandable object. GetPrefix joins the three private formatters into a URL-style
 * prefix, and ToString returns that same text for display. The RefreshProperties attributes make
 * the grid repaint all fields when one changes, so the shown prefix stays current.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Globalization;

namespace Velvizo.Standalone.Settings
{
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public sealed class BucketBinding : IExtensibleDataObject
    {
        [DataMember(IsRequired = true, Name = "Protocol")]
        [Description("The protocol for the connection.")]
        [RefreshProperties(RefreshProperties.All)]
        public SiteProtocol Protocol { get; set; }

        [DataMember(IsRequired = true, Name = "Address")]
        [Description("The IP address for the connection. Enter '*' without quotes to use all available IPs.")]
        [DisplayName("IP Address")]
        [RefreshProperties(RefreshProperties.All)]
        public string Address { get; set; }

        [DataMember(IsRequired = true, Name = "Port")]
        [Description("The port for incoming connections.")]
        [RefreshProperties(RefreshProperties.All)]
        public int Port { get; set; }

        /// <summary>
        /// This member is the only one that is not required, so stored data may leave it out and
        /// the property stays null.
        /// </summary>
        [DataMember(IsRequired = false, Name = "Certificate")]
        public CertificateRecord Certificate { get; set; }

        [Browsable(false)]
        public ExtensionDataObject ExtensionData { get; set; }

        public string GetPrefix()
        {
            return GetProtocolPrefix() + "://" + GetAddressPrefix() + ":" + GetPortPrefix() + "/";
        }

        public override string ToString()
        {
            return GetPrefix();
        }

        string GetProtocolPrefix()
        {
            // Only Http maps to "http"; every other enum value, present or future, yields "https".
            return Protocol == SiteProtocol.Http ? "http" : "https";
        }

        string GetAddressPrefix()
        {
            return string.IsNullOrEmpty(Address) ? "" : Address;
        }

        string GetPortPrefix()
        {
            // The invariant culture keeps the port free of culture-specific digits or separators
            // in the prefix.
            return Port.ToString(CultureInfo.InvariantCulture);
        }
    }
}
