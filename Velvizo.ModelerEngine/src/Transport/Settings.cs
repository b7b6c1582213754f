/*
 * Stores the master database connection settings (adapter type, server name, database name and
 * credentials) under the single storage key "Settings". Settings is a thin pass-through to
 * SetupInfo's static and instance methods. SetupInfo, through ObjectStorer, serializes itself to
 * text and reads itself back.
 */
using System.Runtime.Serialization;
using Velvizo.Database.Manager;
using Velvizo.Extensibility.Operation;

namespace Velvizo.ModelerEngine.Transport
{
    internal static class Settings
    {
        public static void SaveInfo(SetupInfo info)
        {
            info.Save();
        }

        public static SetupInfo GetInfo()
        {
            return SetupInfo.LoadSettings();
        }

        public static void Clear()
        {
            SetupInfo.Clear();
        }
    }

    [DataContract]
    public class SetupInfo : IExtensibleDataObject
    {
        /// <summary>
        /// Credentials start non-null, so a fresh instance can be compared or filled in without a
        /// null check.
        /// </summary>
        public SetupInfo()
        {
            MasterDbCredentials = new AccessCredentials();
        }

        [DataMember(Name = "MasterDbType", IsRequired = true)]
        public DatabaseAdapterType MasterDbType { get; set; }

        [DataMember(Name = "ServerName", IsRequired = true)]
        public string ServerName { get; set; }

        [DataMember(Name = "MasterDbName", IsRequired = true)]
        public string MasterDbName { get; set; }

        [DataMember(Name = "MasterDbCredentials", IsRequired = true)]
        public AccessCredentials MasterDbCredentials { get; set; }

        /// <summary>
        /// Lets a data contract serializer keep members it does not recognise, so they survive a
        /// load and save round trip.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Strings are compared with ==, which is ordinal and case-sensitive; other and both
        /// credential objects must be non-null.
        /// </summary>
        public bool IsEqualTo(SetupInfo other)
        {
            return MasterDbType == other.MasterDbType
                && ServerName == other.ServerName
                && MasterDbName == other.MasterDbName
                && MasterDbCredentials.IsEqualTo(other.MasterDbCredentials);
        }

        /// <summary>
        /// Returns null when nothing has been saved yet or after Clear.
        /// </summary>
        public static SetupInfo LoadSettings()
        {
            return ObjectStorer.Load<SetupInfo>("Settings");
        }

        public void Save()
        {
            ObjectStorer.Save("Settings", this);
        }

        public static void Clear()
        {
            ObjectStorer.Clear("Settings");
        }
    }
}
