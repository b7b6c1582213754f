/*
 * Serializable pair of package name and form name that picks the main form of a site, shown in the
 * property grid as an expandable object. ToString joins both names with a dot for display.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Velvizo.Standalone.Settings
{
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public sealed class ObjectDescriptor : IExtensibleDataObject
    {
        [DataMember(IsRequired = true, Name = "PackageName")]
        [RefreshProperties(RefreshProperties.All)]
        [DisplayName("Package")]
        [Description("Name of the package that contains the main Form.")]
        public string PackageName { get; set; }

        [RefreshProperties(RefreshProperties.All)]
        [DataMember(IsRequired = true, Name = "ObjectName")]
        [DisplayName("Form")]
        [Description("Name of the Form to use as default (main) object of the site.")]
        public string ObjectName { get; set; }

        [Browsable(false)]
        public ExtensionDataObject ExtensionData { get; set; }

        public override string ToString()
        {
            // If either part is missing, the result is "" and never a half-formed name such as
            // "Pkg.".
            if (string.IsNullOrEmpty(PackageName) || string.IsNullOrEmpty(ObjectName))
            {
                return "";
            }

            // PackageName "Sales" and ObjectName "Main" give "Sales.Main".
            return PackageName + "." + ObjectName;
        }
    }
}
