/*
 * Bucket record that redirects requests arriving on its binding to the URL held in Target. It
 * fills in the abstract members of BaseBucket: the target description is the URL itself, Clone
 * copies through ObjectSerializer, and GetProperties appends the target to the base list.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Velvizo.Execution.Persistence;

namespace Velvizo.Standalone.Settings
{
    [DataContract]
    [DefaultProperty("Name")]
    public sealed class RedirectRecord : BaseBucket
    {
        #region Properties

        [DataMember(IsRequired = true, Name = "Target")]
        [Description("Defines the URL to redirect requests to.")]
        [Category(MainCategory)]
        public string Target { get; set; }

        #endregion

        #region Methods

        public override string GetTargetDescription()
        {
            return Target;
        }

        /// <summary>
        /// The record starts with the empty binding from the base constructor; defaults are applied
        /// only when the caller invokes LoadDefaultValues.
        /// </summary>
        public static RedirectRecord CreateEmptyRecord()
        {
            return new RedirectRecord();
        }

        public override BaseBucket Clone()
        {
            // The copy is built by ObjectSerializer, so it carries only what that serializer
            // copies and is not a field-by-field copy.
            return ObjectSerializer.Clone(this);
        }

        public override List<Tuple<string, string>> GetProperties()
        {
            // The base list keeps its order, so Target always comes last, after Prefix and any
            // Certificate.
            List<Tuple<string, string>> rv = base.GetProperties();
            rv.Add(new Tuple<string, string>("Target", Target));
            return rv;
        }

        #endregion
    }
}
