/*
 * Serializable description of a database connection target, shown in the property grid as an
 * expandable object. ToString builds a display string from GetFullHost and the database name.
 * NotNull turns missing parts into empty text so that concatenation never places the word "null"
 * in the result.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Velvizo.Execution.Persistence;
using Velvizo.Database.Manager;

namespace Velvizo.Standalone.Settings
{
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public sealed class EnvironmentRecord : IExtensibleDataObject
    {
        [DataMember(IsRequired = true, Name = "ServerType")]
        [Description("Defines the database type of the environment.")]
        [RefreshProperties(RefreshProperties.All)]
        public DatabaseAdapterType ServerType { get; set; }

        [DataMember(IsRequired = true, Name = "Host")]
        [Description("Defines the host name or IP of the database server.")]
        [RefreshProperties(RefreshProperties.All)]
        public string Host { get; set; }

        [DataMember(IsRequired = true, Name = "InstanceName")]
        [Description("Optionally defines the name of the database server instance.")]
        [RefreshProperties(RefreshProperties.All)]
        public string InstanceName { get; set; }

        [DataMember(IsRequired = true, Name = "DatabaseName")]
        [Description("Defines the name of the database within the server instance.")]
        [RefreshProperties(RefreshProperties.All)]
        public string DatabaseName { get; set; }

        [Browsable(false)]
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Maps null to "" and leaves other values, including whitespace, unchanged.
        /// </summary>
        string NotNull(string value)
        {
            return value == null ? "" : value;
        }

        public override string ToString()
        {
            // The check uses whitespace-aware tests, so a host and database name of only spaces
            // also count as empty and yield "".
            if (string.IsNullOrWhiteSpace(Host) && string.IsNullOrWhiteSpace(DatabaseName))
            {
                return "";
            }

            string hostName = GetFullHost();

            // With a host but no database name, the result is the host alone, optionally with its
            // instance part.
            if (string.IsNullOrWhiteSpace(DatabaseName))
            {
                return hostName;
            }

            // Host "db1", instance "SQLX" and database "Main" give "db1\SQLX:Main".
            return hostName + ":" + DatabaseName;
        }

        public string GetFullHost()
        {
            // A backslash joins host and instance only when InstanceName is non-empty; a
            // whitespace-only instance still counts as present, and a null host with instance "A"
            // gives "\A".
            return string.IsNullOrEmpty(InstanceName) ? NotNull(Host) : NotNull(Host) + @"\" + NotNull(InstanceName);
        }

        /// <summary>
        /// New records default to Firebird, which the property grid shows until changed.
        /// </summary>
        public EnvironmentRecord()
            : base()
        {
            ServerType = DatabaseAdapterType.Firebird;
        }
    }
}
