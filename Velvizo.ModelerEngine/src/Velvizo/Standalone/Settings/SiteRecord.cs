using Velvizo.Database.Manager;
using Velvizo.Execution.Persistence;
using Velvizo.ModelerEngine.Node;
using Velvizo.ModelerEngine.Transport;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Velvizo.Standalone.Settings
{
    /// <summary>
    /// Site configuration including the environment, the access credentials and the main form.
    /// </summary>
    [DataContract]
    [DefaultProperty("Bucket")]
    public class SiteRecord: BaseBucket
    {
        private  EnvironmentRecord _environment;
        private  AccessCredentials _credentials;
        private  ObjectDescriptor _mainForm;
        /// <summary>
        /// Get the database environment's record.
        /// </summary>
        [Category("\tMain")]
        [Description("Specifies the environment associated with the site.")]
        [DataMember(Name ="Environment", IsRequired = true)]
        public EnvironmentRecord Environment
        {
            get
            {
                return _environment;
            }
            set
            {
                _environment = value;
            }
        }

        /// <summary>
        /// Get the host access credentials for the connection.
        /// </summary>
        [Category("\tMain")]
        [Description("Defines the authentication credentials to access the environment's database.")]
        [DataMember(Name ="Credentials", IsRequired = true)]
        public AccessCredentials Credentials
        {
            get
            {
                return _credentials;
            }
            set
            {
                _credentials = value;
            }
        }
        /// <summary>
        /// Get the default form for the website.
        /// </summary>
        [Category("\tMain")]
        [Description("Specifies the default form for the website.")]
        [DataMember(Name = "MainForm", IsRequired = true)]
        public ObjectDescriptor MainForm
        {
            get
            {
                return _mainForm;
            }
            set
            {
                _mainForm = value;
            }
        }

        /// <summary>
		/// Create an empty site record.
		/// </summary>
		public static SiteRecord CreateEmptyRecord()
        {
            // All three parts are created non-null, because LoadDefaultValues and other callers
            // reach into Credentials and Environment without null checks.
            var record = new SiteRecord
            {
                Environment = new EnvironmentRecord(),
                Credentials = new AccessCredentials() { Authenticated = true },
                MainForm = new ObjectDescriptor()
            };
            return record;
        }

        /// <summary>
        /// Load default configuration values into this entity. Overriden method.
        /// </summary>
        public override void LoadDefaultValues()
        {
            // Requires Credentials and Environment to be set already (for example by
            // CreateEmptyRecord); a record with either one null fails here.
            base.LoadDefaultValues();
            // Integrated authentication is the default, so a new site needs no user or password
            // until one is chosen.
            Credentials.Authenticated = true;
            Environment.ServerType = DatabaseAdapterType.SqlServer;
        }

        /// <summary>
        /// Determine whether the environment requires at least one host defined.
        /// </summary>
        public bool IsHostNeeded(IPlatformNode node)
        {
            // A new adapter is built on every call just to read its capability flags; the answer
            // depends only on Environment.ServerType.
            var adapter = DatabaseManager.CreateAdapter(node, Environment.ServerType);
            return adapter.Supports.SupportsRemoteHost;
        }
        /// <summary>
        /// Make a clone of the entity. Overriden method.
        /// </summary>
        public override BaseBucket Clone()
        {
            // Copies through ObjectSerializer rather than field by field, so the copy gets its own
            // Environment, Credentials and MainForm objects instead of sharing them.
            return ObjectSerializer.Clone<SiteRecord>(this);
        }
        /// <summary>
        /// Get a list a pairs where each pair contains the property name and the property value described by the current entity.
        /// </summary>
        public override List<Tuple<string, string>> GetProperties()
        {
            // Rows are appended after the base rows; each group is skipped when its object is
            // null, so a partial record still lists what it has.
            List<Tuple<string, string>> properties = base.GetProperties();
            if (Environment != null)
            {
                properties.Add(new Tuple<string, string>(Resources.DatabaseType, Enum.GetName(typeof(DatabaseAdapterType), Environment.ServerType)));
                properties.Add(new Tuple<string, string>(Resources.Host, Environment.Host));
                // Instance appears only when it has non-blank text, while Host and DatabaseName
                // are listed even when null or empty.
                if (!string.IsNullOrWhiteSpace(Environment.InstanceName))
                    properties.Add(new Tuple<string, string>(Resources.Instance, Environment.InstanceName));
                properties.Add(new Tuple<string, string>(Resources.DatabaseName, Environment.DatabaseName));
            }
            if (Credentials != null)
                properties.Add(new Tuple<string, string>(Resources.Authentication, Credentials.ToString()));
            if (MainForm != null)
                properties.Add(new Tuple<string, string>(Resources.MainForm, MainForm.ToString()));
            return properties;
        }
        public override string GetTargetDescription()
        {
            // Returns null when no environment is set.
            return Environment?.ToString();
        }
    }
}
