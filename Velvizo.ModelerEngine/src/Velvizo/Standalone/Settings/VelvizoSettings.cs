/*
 * Root container for all bucket records, stored under StorageKey through ObjectStorer. Load falls
 * back to an empty instance when nothing is stored or the stored data can't be deserialized, so
 * callers always receive a usable object. Save writes the whole object under the same key.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.Standalone.Settings
{
    [DataContract]
    public sealed class VelvizoSettings : IExtensibleDataObject
    {
        // Constant
        // Not "Settings", SetupInfo's key: on Windows both would be one file.
        public const string StorageKey = "sites";

        // Properties 
        [DataMember(IsRequired = true, Name = "Buckets")]
        public Dictionary<string, BaseBucket> Buckets { get; set; }
        public ExtensionDataObject ExtensionData { get; set; }

        public void Save()
        {
            // This writes the whole object, all buckets included; nothing is merged with data
            // already stored.
            ObjectStorer.Save(StorageKey, this);
        }

        public static VelvizoSettings Load()
        {
            VelvizoSettings rv = null;
            // A SerializationException is swallowed, so unreadable stored data is replaced by
            // empty settings, and that data is overwritten on the next Save.
            try
            {
                rv = ObjectStorer.Load<VelvizoSettings>(StorageKey);
            }
            catch (SerializationException)
            {
            }

            // A null result from ObjectStorer, as well as a swallowed failure, ends here.
            if (rv == null)
            {
                rv = new VelvizoSettings();
            }
            return rv;
        }

        public VelvizoSettings()
        {
            // A new instance gets an empty dictionary so callers can add buckets without a null
            // check.
            Buckets = new Dictionary<string, BaseBucket>();
        }
    }
}
