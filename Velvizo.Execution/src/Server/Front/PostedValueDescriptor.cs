using System;
using System.Globalization;

namespace Velvizo.Execution.Server.Front
{
    /// <summary>
    /// Class used to parse a form element id.
    /// </summary>
    internal sealed class PostedValueDescriptor
    {
        public int Prefix { get; set; }
        public string ElementId { get; set; }

        /// <summary>
        /// Parses the provided string into a data field.
        /// </summary>
        public static PostedValueDescriptor Parse(string text)
        {
            int prefix;
            string elementId = PostedValueDescriptor.ParseOptionalPrefix(text, out prefix);
 
            return new PostedValueDescriptor {
                Prefix = prefix,
                ElementId = elementId
            };
        }

        /// <summary>
        /// Strips an optional prefix from the provided identifier and
        /// provides it into the provided integer object.
        /// </summary>
        public static string ParseOptionalPrefix(string identifier, out int prefix)
        {
            const string doubleStart = ServerConstants.Eid + ServerConstants.Eid;
            // An id starting with the marker twice is never split and is returned whole with
            // prefix 0.
            if (identifier.StartsWith(doubleStart))
            {
                prefix = 0;
                return identifier;
            }

            if (identifier.StartsWith(ServerConstants.Eid))
            {
                // The search starts at index 1, so the '_' separating prefix from id must come
                // after the first character. With no separator the id is kept whole.
                int marker = identifier.IndexOf('_', 1);
                if (marker == -1)
                {
                    prefix = 0;
                    return identifier;
                }
                // The digits between the first character and the separator become the prefix; for
                // marker followed by "12_name" the prefix is 12 and the id is "name".
                if (int.TryParse(identifier.Substring(1, marker - 1), NumberStyles.Any, CultureInfo.InvariantCulture, out prefix))
                {
                    return identifier.Substring(marker + 1);
                }
                // When the prefix is not a number, TryParse leaves prefix at 0 and the id is
                // returned unchanged.
                return identifier;
            }

            prefix = 0;
            return identifier;
        }
    }
}
