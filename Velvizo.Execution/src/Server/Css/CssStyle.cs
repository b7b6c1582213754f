using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Velvizo.Execution.Server.Css
{    
    /// <summary>
    /// A cascading style tree that can describe style information and more.
    /// </summary>
    [DataContract]
    [System.Serializable]
    public sealed class CssStyle : ISelectorContainer 
    {
        /// <summary>
        /// The two parts match the literal pieces GetComponentPrefix joins around the id.
        /// </summary>
        public const string PrefixLeft = "div[data-gt-css";
        public const string PrefixRight = "] ";

		long id;
		string name;
        List<CssSelector> children;
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id"></param>
        public CssStyle(long id)
        {
            children = new List<CssSelector>();
            Id = id;
        }
        
        /// <summary>
        /// Returns a string with the styles expressed in css.
        /// </summary>
        public string ToCSS()
        {
            StringBuilder builder = new StringBuilder();
            // An empty prefix yields unscoped rules.
            Print(builder, "");

            return builder.ToString();
        }

        /// <summary>
        /// Returns a string with the styles expressed in css contained with a component.
        /// </summary>
        /// <returns></returns>
        public string ToComponentCSS()
        {
            StringBuilder builder = new StringBuilder();
            Print(builder, GetComponentPrefix());

            return builder.ToString();
        }

        /// <summary>
        /// Gets a prefix to use with all style tags to scope the css to the parent element.
        /// </summary>
        /// <returns></returns>
        string GetComponentPrefix()
        {
            // The invariant culture keeps the id free of culture-specific formatting; e.g. id 42
            // gives "div[data-gt-css42] ", and the trailing space makes each selector a descendant
            // of the scoping div.
            return "div[data-gt-css" + Id.ToString(System.Globalization.CultureInfo.InvariantCulture) + "] ";
        }

        /// <summary>
        /// Prints a css style into a string builder.
        /// </summary>
        public void Print(StringBuilder builder, string prefix)
        {
            foreach (CssSelector selector in Selectors)
                selector.ToCSS(builder, prefix);
        }
        
        /// <summary>
        ///  Gives all selectors an id.
        /// </summary>
        public void GenerateSelectorIds()
        {
            // Numbering starts at 1 for the first top-level selector.
            Numerate(0, this);
        }

        /// <summary>
        /// Depth-first pre-order numbering: a parent gets its number before its children, and the
        /// returned value is the highest number used so far. For two top-level selectors where the
        /// first has one child, the numbers are 1, 2 (the child) and 3. An empty container returns
        /// lastIndex unchanged.
        /// </summary>
        int Numerate(int lastIndex, ISelectorContainer parent)
        {
            foreach (CssSelector child in parent.Selectors)
            {
                lastIndex++;
                child.Number = lastIndex;
                lastIndex = Numerate(lastIndex, child);                
            }

            return lastIndex;
        }

        /// <summary>
        /// Gets or sets the id of this css style.
        /// </summary>
        [DataMember]
        public long Id 
        { 
            get { return id; }
            set { id = value; }
        }
        
        /// <summary>
        /// Gets or sets the name of this style.
        /// </summary>
        [DataMember]
        public string Name 
        { 
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Gets or sets all of the selectors.
        /// </summary>
        [DataMember]
        public List<CssSelector> Selectors
        {
            get { return children; }
            set { children = value; }
        }
    }
}
