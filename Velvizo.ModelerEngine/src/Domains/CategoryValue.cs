using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Velvizo.Extensibility.Operation;

namespace Velvizo.ModelerEngine.Domains
{
    /// <summary>
    /// A value and its display text in a category; both are expected non-null, as "" is a
    /// meaningful value.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class CategoryValue
    {
        [DataMember]
        public string Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [DataMember]
        public string Text
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CategoryValue(string value, string text)
        {
            // We assume none is null. Otherwise we'll have to complicate the code
            // to make it work where null is assumed as different from "".
            // That is, for example "" has sense as item value, null does not.
            Value = value;
            Text = text;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsEqualTo(CategoryValue other)
        {
            // Ordinal comparison of both parts; a null other is never equal.
            return other != null && other.Value == Value && other.Text == Text;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CategoryValue GetCopy()
        {
            return new CategoryValue(Value, Text);
        }
    }
}
