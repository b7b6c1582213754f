/*
 * Abstract, serializable base for an address-bound site record. It pairs an Enabled flag with a
 * BucketBinding, and each subclass supplies its own target description and clone. The KnownType
 * attributes let a BaseBucket-typed member, such as the Buckets dictionary in VelvizoSettings,
 * hold either SiteRecord or RedirectRecord and read it back. ExtensionData keeps unknown
 * data-contract members across a read and write cycle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Velvizo.Execution.Persistence;

namespace Velvizo.Standalone.Settings
{
    [DataContract]
    [KnownType(typeof(SiteRecord))]
    [KnownType(typeof(RedirectRecord))]
    public abstract class BaseBucket : IExtensibleDataObject
    {
        /// <summary>
        /// The leading tab is part of the category name, so any property meant to share this
        /// category must use this constant rather than the plain word.
        /// </summary>
        protected const string MainCategory = "\tMain";

        public abstract string GetTargetDescription();

        public abstract BaseBucket Clone();

        [DataMember(IsRequired = true, Name = "Enabled")]
        [Browsable(false)]
        public bool Enabled { get; set; }

        [DataMember(IsRequired = true, Name = "Bucket")]
        [Description("Defines the addresses that are associated with this record.")]
        [DisplayName("\tBinding")]
        [Category(MainCategory)]
        public BucketBinding Bucket { get; set; }

        [Browsable(false)]
        public ExtensionDataObject ExtensionData { get; set; }

        public string GetPrefix()
        {
            return Bucket.GetPrefix();
        }

        public virtual void LoadDefaultValues()
        {
            Bucket.Protocol = SiteProtocol.Http;
            Bucket.Port = 80;
            Bucket.Address = "*";
        }

        public virtual List<Tuple<string, string>> GetProperties()
        {
            List<Tuple<string, string>> rv = new List<Tuple<string, string>> { new Tuple<string, string>("Prefix", Bucket.GetPrefix()) };
            if (Bucket.Certificate != null)
            {
                rv.Add(new Tuple<string, string>("Certificate", Bucket.Certificate.ToString()));
            }
            return rv;
        }

        protected BaseBucket()
            : base()
        {
            // GetPrefix, LoadDefaultValues and GetProperties all dereference Bucket without a null
            // check, so every new record starts with an empty binding.
            Bucket = new BucketBinding();
        }
    }
}
