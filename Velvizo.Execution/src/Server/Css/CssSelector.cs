/*
 * Holds one CSS selector as a code string, a map of property values and a list of nested
 * selectors, and writes them out as CSS text. SetValue, GetValue and ClearProperty keep at most
 * one value per property, and a blank value counts as absent. ToCSS walks the tree recursively.
 * For each selector it writes the shared prefix and the selector's code, then its known properties
 * two spaces deeper, then its children nested inside its braces. GetDataType sorts a selector code
 * into empty, element, class or other kinds.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using Velvizo.CommonUI.Reference;

namespace Velvizo.Execution.Server.Css
{    
    /// <summary>
    /// A code selector within a css style.
    /// </summary>
    [DataContract]
    [System.Serializable]
    public sealed class CssSelector : ISelectorContainer
    {
		int number;
		string code;
        Dictionary<CssProperty, string> values;
        List<CssSelector> children;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="number"></param>
        /// <param name="code"></param>
        public CssSelector(int number, string code)
        {
            values = new Dictionary<CssProperty, string>();
            children = new List<CssSelector>();
            Code = code;
            Number = number;
        }

        /// <summary>
        /// Sets a value.
        /// </summary>
        public void SetValue(CssProperty property, string value)
        {
            // Clearing first means a null or whitespace value removes the property. It also means
            // Add never meets an existing key.
            ClearProperty(property);
            if (!string.IsNullOrWhiteSpace(value))
                Values.Add(property, value);
        }

        internal void ToCSS(StringBuilder builder, string prefix)
        {
            ToCSS(builder, prefix, 0);
        }
                
        /// <summary>
        /// Example with prefix "p ", code "h1", one property and one child "b": this writes "p h1"
        /// and an opening brace, then the property line indented two spaces. The child follows as "
        /// p b" with its own braces at indentation two, and then the closing brace. Every level
        /// repeats the full prefix.
        /// </summary>
        void ToCSS(StringBuilder builder, string prefix, int indentation)
        {
            string indentationText = new string(' ', indentation);
            string propertyIndentationText = new string(' ', indentation + 2);

            builder.Append(indentationText);
            builder.Append(prefix);
            builder.Append(Code);
            builder.AppendLine("	{");

            PrintValues(builder, propertyIndentationText);
            PrintChildren(builder, prefix, indentation);

            builder.Append(indentationText);
            builder.AppendLine("}");
        }

        internal void PrintValues(StringBuilder builder, string indentation)
        {
            var properties = new HtmlReference().GetCssProperties();

            foreach (var kvp in Values)
            {
                CssPropertyMetadata metaData;

                // Only properties that have metadata in the HTML reference are written, using its
                // CssCode as the name. Other stored entries are left out of the output without
                // notice.
                if (properties.TryGetValue(kvp.Key, out metaData))
                {
                    builder.Append(indentation);
                    builder.Append(metaData.CssCode);
                    builder.Append(": ");
                    builder.Append(kvp.Value);
                    builder.AppendLine(";");
                }
            }
        }

        void PrintChildren(StringBuilder builder, string prefix, int indentation)
        {
            foreach (CssSelector child in Selectors)
                child.ToCSS(builder, prefix, indentation + 2);
        }

        /// <summary>
        /// Gets the css value for a given property.
        /// </summary>
        public string GetValue(CssProperty property)
        {
            string value;

            if (Values.TryGetValue(property, out value))
                return value;

            // An unset property reads as an empty string, never null.
            return "";
        }

        /// <summary>
        /// Clears a property.
        /// </summary>
        /// <param name="property"></param>
        public void ClearProperty(CssProperty property)
        {
            if (Values.ContainsKey(property))
                Values.Remove(property);
        }
        
        /// <summary>
        /// Gets the number assigned to this selector.
        /// </summary>
        [DataMember]
        public int Number 
        {
            get { return number; }
            set { number = value; }
        }
        
        /// <summary>
        /// Gets or sets the code of the css style.
        /// </summary>
        [DataMember]
        public string Code
        {
            get { return code; }
            set { code = value; }
        }

        /// <summary>
        /// Gets or sets css values accessed by their code.
        /// </summary>
        [DataMember]
        public Dictionary<CssProperty, string> Values
        {
            get { return values; }
            set { values = value; }
        }

        /// <summary>
        /// Gets or sets more selectors within this selector.
        /// </summary>
        [DataMember]
        public List<CssSelector> Selectors
        {
            get { return children; }
            set { children = value; }
        }

        /// <summary>
        /// Gets the datatype of this selector.
        /// </summary>
        public SelectorDataType DataType
        {
            // Computed from Code on each read, so it follows any change to Code.
            get { return GetDataType(Code); }
        }

        /// <summary>
        /// Order matters: a blank code is Empty before any name check, and a code that IsValidName
        /// accepts whole is Element. Only after that is the class pattern tried, and everything
        /// else is Other.
        /// </summary>
        internal static SelectorDataType GetDataType(string code)
        {
            if (IsEmpty(code))
                return SelectorDataType.Empty;

            if (Database.Structure.Identifiers.IsValidName(code))
                return SelectorDataType.Element;

            if (IsClass(code))
                return SelectorDataType.Class;

            return SelectorDataType.Other;
        }

        static bool IsEmpty(string code)
        {
            return string.IsNullOrWhiteSpace(code);
        }

        internal static bool IsClass(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
                return false;

            string trim = code.Trim();

            // Example: " .main " trims to ".main", which has length 5 and starts with a dot, so
            // "main" goes to IsValidName. A lone "." fails the length check.
            return trim.Length > 1 && 
                trim[0] == '.' && 
                Database.Structure.Identifiers.IsValidName(trim.Substring(1));
        }
    }
}
