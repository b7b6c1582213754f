/*
 * Builds a set of process-wide lookup tables describing HTML attributes, elements, element
 * categories, CSS properties, CSS advanced selectors, tag names, flag attributes and CSS synonyms.
 * The tables are filled once, the first time any HtmlReference is constructed. The constructor
 * calls CheckPopulateStaticReference, which guards PopulateStaticReference with the _loaded flag
 * and a lock on _lockObject, so concurrent first constructions load only once.
 * PopulateStaticReference then runs each Load method in a fixed sequence, each one assigning or
 * filling its own static table. LoadAdvancedSelectors fills the selector table with a family, a
 * description and an example syntax for each CSS combinator, pseudo-element and pseudo-class.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.CommonUI.Reference
{
    public sealed partial class HtmlReference
    {
        // *****************************************************************
        // VARIABLES
        // *****************************************************************

        private static Dictionary<HtmlAttribute, string> _attributes;
        /// <summary>
        /// Metadata for each HTML element, keyed by the element's enum value and assigned during
        /// PopulateStaticReference.
        /// </summary>
        private static Dictionary<HtmlElementType, HtmlElementMetadata> _elements;
        /// <summary>
        /// Metadata for each element category. LoadElementCategories runs just before LoadElements,
        /// so this table is assigned before the element table.
        /// </summary>
        private static Dictionary<HtmlElementCategory, HtmlElementCategoryMetadata> _elementCategories;
        /// <summary>
        /// Metadata for each CSS property, keyed by the CssProperty enum value.
        /// </summary>
        private static Dictionary<CssProperty, CssPropertyMetadata> _properties;
        /// <summary>
        /// Selector metadata keyed by CssAdvancedSelectorType and assigned in LoadAdvancedSelectors
        /// below. Each value also carries its own type as the first constructor argument.
        /// </summary>
        private static Dictionary<CssAdvancedSelectorType, CssAdvancedSelectorMetadata> _selectors;
        /// <summary>
        /// Reverse lookup from a tag name string to its element enum value. It uses the default
        /// string comparer unless the loader supplies a different one.
        /// </summary>
        private static Dictionary<string, HtmlElementType> _tagToType;
        /// <summary>
        /// Set of property or attribute names held as plain strings, so membership checks are by
        /// exact string match.
        /// </summary>
        private static HashSet<string> _globalProperties;
        /// <summary>
        /// Set of attribute names, held as strings, that LoadFlagAttributes fills.
        /// </summary>
        private static HashSet<string> _flagAttributes;
        /// <summary>
        /// The readonly modifier fixes only which dictionary this field refers to; its entries can
        /// still be added or changed, for example by LoadCssIndex.
        /// </summary>
        private static readonly Dictionary<string, CssProperty> _cssIndex;
        /// <summary>
        /// String-to-string map, filled by LoadCssSynonyms, the last step of the load sequence.
        /// </summary>
        private static Dictionary<string, string> _cssSynonyms;
        /// <summary>
        /// Set to true only after PopulateStaticReference returns normally. If any loader throws,
        /// the flag stays false and the next construction retries the whole load.
        /// </summary>
        private static bool _loaded;
        /// <summary>
        /// Shared lock used by CheckPopulateStaticReference so that only one thread runs the load
        /// sequence at a time.
        /// </summary>
        private static readonly object _lockObject;

        // *****************************************************************
        // CONSTRUCTORS
        // *****************************************************************

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HtmlReference()
        {
            // Every instance shares the static tables; constructing an instance is what triggers
            // the one-time load. Later constructions only read the flag and return.
            CheckPopulateStaticReference();
        }

        // *****************************************************************
        // METHODS
        // *****************************************************************

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CheckPopulateStaticReference()
        {
            // The first check avoids taking the lock once the tables are loaded, which keeps every
            // construction after the first one cheap.
            if (!_loaded)
            {
                // Threads that arrive while another thread is loading wait here until that load
                // has finished.
                lock (_lockObject)
                {
                    // The flag is checked again inside the lock because a waiting thread may get
                    // the lock after another thread has already finished loading; without this
                    // check the tables would be rebuilt and reassigned.
                    if (!_loaded)
                    {
                        // The whole sequence runs while the lock is held, so other constructors
                        // block until every table has been assigned.
                        PopulateStaticReference();
                        // The flag is set only after loading so that a thread passing the outer
                        // check never sees it true while the tables are still being built.
                        _loaded = true;
                    }
                }
            }
        }


        /// <summary>
        /// Runs the loaders in a fixed order, each one filling its own table. Reordering is only
        /// safe if no loader reads a table that a later loader fills.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PopulateStaticReference()
        {
            // Attributes are loaded first, before any element data.
            LoadAttributes();
            // Categories are loaded before elements.
            LoadElementCategories();
            // Element metadata comes after categories and before the tag-name map and element
            // properties.
            LoadElements();
            // CSS property metadata is loaded into _properties.
            LoadProperties();
            // Builds the selector table, defined below.
            LoadAdvancedSelectors();
            // Builds the tag-to-type reverse map after the element table exists.
            LoadTagToType();
            // Runs after elements and properties are both loaded.
            LoadElementProperties();
            // Fills the set of flag attribute names.
            LoadFlagAttributes();
            // Runs after LoadProperties in this sequence.
            LoadCssIndex();
            // Synonyms are loaded last.
            LoadCssSynonyms();
        }

        /// <summary>
        /// Replaces _selectors with a new dictionary that holds one entry per listed selector type.
        /// Each entry gives its family (combinator, pseudo-element, pseudo-class or pseudo-class
        /// function), a description and example syntax.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LoadAdvancedSelectors()
        {
            // The collection initializer calls Add for each entry, so listing the same enum key
            // twice would throw ArgumentException here and abort the whole load, leaving _loaded
            // false. Keep each key equal to the type passed as the first constructor argument. The
            // After and Before examples contain an embedded carriage return and line feed that
            // separate sample markup from the selector.
            _selectors = new Dictionary<CssAdvancedSelectorType, CssAdvancedSelectorMetadata>()
        {
            { CssAdvancedSelectorType.AdjacentSibling, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.AdjacentSibling, CssAdvancedSelectorFamily.Combinator, "Matches the second element if it is immediately preceded by the first", "E1 + E2") },
            { CssAdvancedSelectorType.GeneralSibling, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.GeneralSibling, CssAdvancedSelectorFamily.Combinator, "Matches the second element if it follows (but not necessarily immediately) the first", "E1 ~ E2") },
            { CssAdvancedSelectorType.Child, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Child, CssAdvancedSelectorFamily.Combinator, "Matches every element that is a child of the first element", "E1 > E2") },
            { CssAdvancedSelectorType.Descendant, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Descendant, CssAdvancedSelectorFamily.Combinator, "Matches every element that is a descendant of the first element", "E1 E2") },
            { CssAdvancedSelectorType.Multiple, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Multiple, CssAdvancedSelectorFamily.Combinator, "Matches every element that matches any of the selectors", "E1, E2") },
            { CssAdvancedSelectorType.After, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.After, CssAdvancedSelectorFamily.PseudoElement, "Matches a pseudo element that defines a location in the element content after the end of the closing tag", "<span class=\"example\">example</span>,\r\n.example:after") },
            { CssAdvancedSelectorType.Before, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Before, CssAdvancedSelectorFamily.PseudoElement, "Matches a pseudo element that defines a location at the start of the element content", "<span class=\"example\">example</span>,\r\n.example:before") },
            { CssAdvancedSelectorType.FirstLetter, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.FirstLetter, CssAdvancedSelectorFamily.PseudoElement, "Matches the first letter of a block of text", "E:first-letter") },
            { CssAdvancedSelectorType.FirstLine, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.FirstLine, CssAdvancedSelectorFamily.PseudoElement, "Matches the first line of a block of text", "E:first-line") },
            { CssAdvancedSelectorType.Selection, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Selection, CssAdvancedSelectorFamily.PseudoElement, "Matches the portion of the document that has been highlighted (selected) by the user", "E::selection") },
            { CssAdvancedSelectorType.Active, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Active, CssAdvancedSelectorFamily.PseudoClass, "Matches an active link. A link becomes active when the user begins to follow it (such as while the mouse button is depressed over the link)", ":active") },
            { CssAdvancedSelectorType.Checked, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Checked, CssAdvancedSelectorFamily.PseudoClass, "Matches a checked radio button or checkbox element", ":checked") },
            { CssAdvancedSelectorType.Default, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Default, CssAdvancedSelectorFamily.PseudoClass, "Matches whichever element would be activated if the Enter key was pressed", ":default") },
            { CssAdvancedSelectorType.Disabled, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Disabled, CssAdvancedSelectorFamily.PseudoClass, "Matches any disabled user interface element", ":disabled") },
            { CssAdvancedSelectorType.Empty, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Empty, CssAdvancedSelectorFamily.PseudoClass, "Matches any element that has no children or any text content", ":empty") },
            { CssAdvancedSelectorType.Enabled, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Enabled, CssAdvancedSelectorFamily.PseudoClass, "Matches any enabled user interface element", ":enabled") },
            { CssAdvancedSelectorType.First, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.First, CssAdvancedSelectorFamily.PseudoClass, "Matches an element when printed or in a paged medium view (such as printer or print preview). Allows authors to alter margins and to apply headers and footers", "@page :first") },
            { CssAdvancedSelectorType.FirstChild, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.FirstChild, CssAdvancedSelectorFamily.PseudoClass, "Matches any element that is the first (topmost) child element of its parent", "E:first-child") },
            { CssAdvancedSelectorType.FirstOfType, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.FirstOfType, CssAdvancedSelectorFamily.PseudoClass, "Matches the first sibling of type E", ":first-of-type") },
            { CssAdvancedSelectorType.Focus, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Focus, CssAdvancedSelectorFamily.PseudoClass, "Matches any element that currently has keyboard focus. (Mouse hover or text selection doesn't count.)", ":focus") },
            { CssAdvancedSelectorType.Hover, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Hover, CssAdvancedSelectorFamily.PseudoClass, "Matches elements over which the cursor is positioned, as when a mouse hovers over a box", ":hover") },
            { CssAdvancedSelectorType.Indeterminate, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Indeterminate, CssAdvancedSelectorFamily.PseudoClass, "Matches a radio button, checkbox, or other user interface control whose state is indeterminate", ":indeterminate") },
            { CssAdvancedSelectorType.InRange, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.InRange, CssAdvancedSelectorFamily.PseudoClass, "Matches elements that have a defined range, and the value specified is in range", ":in-range") },
            { CssAdvancedSelectorType.Invalid, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Invalid, CssAdvancedSelectorFamily.PseudoClass, "Matches form controls whose contents does not satisfy the requirements of the constraint validation", ":invalid") },
            { CssAdvancedSelectorType.LastChild, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.LastChild, CssAdvancedSelectorFamily.PseudoClass, "Matches any element that is the last (bottommost) child element of its parent", "E:last-child") },
            { CssAdvancedSelectorType.LastOfType, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.LastOfType, CssAdvancedSelectorFamily.PseudoClass, "Matches the last sibling of type E", ":last-of-type") },
            { CssAdvancedSelectorType.Left, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Left, CssAdvancedSelectorFamily.PseudoClass, "Matches any left page if you are using the two-sided printing, otherwise, it matches any page", "@page :left") },
            { CssAdvancedSelectorType.Link, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Link, CssAdvancedSelectorFamily.PseudoClass, "Matches a link that has not been visited by the user", ":link") },
            { CssAdvancedSelectorType.OnlyChild, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.OnlyChild, CssAdvancedSelectorFamily.PseudoClass, "Matches any element if it is the only child element of its parent. (It is a shortcut for \"first-child:last-child\" or \"nth-child(1):nth-last-child(1)\", but requires less specificity.)", "E:only-child") },
            { CssAdvancedSelectorType.OnlyOfType, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.OnlyOfType, CssAdvancedSelectorFamily.PseudoClass, "Matches the only child element of type E", ":only-of-type") },
            { CssAdvancedSelectorType.Optional, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Optional, CssAdvancedSelectorFamily.PseudoClass, "Matches form controls not required to be filled in", ":optional") },
            { CssAdvancedSelectorType.OutOfRange, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.OutOfRange, CssAdvancedSelectorFamily.PseudoClass, "Matches elements that have a defined range, and the value specified is out of range", ":out-of-range") },
            { CssAdvancedSelectorType.ReadOnly, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.ReadOnly, CssAdvancedSelectorFamily.PseudoClass, "Matches elements that are not editable by the user. (This is the opposite of the :read-write selector, which matches text fields in normal conditions.)", ":read-only") },
            { CssAdvancedSelectorType.ReadWrite, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.ReadWrite, CssAdvancedSelectorFamily.PseudoClass, "Matches elements that are editable (normally text fields)", ":read-write") },
            { CssAdvancedSelectorType.Required, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Required, CssAdvancedSelectorFamily.PseudoClass, "Matches form controls that require a value to be set by the user", ":required") },
            { CssAdvancedSelectorType.Right, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Right, CssAdvancedSelectorFamily.PseudoClass, "Matches any right page if you are using the two-sided printing, otherwise, it matches every page", "@page :right") },
            { CssAdvancedSelectorType.Root, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Root, CssAdvancedSelectorFamily.PseudoClass, "Matches an element that is the root element of the document", ":root") },
            { CssAdvancedSelectorType.Target, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Target, CssAdvancedSelectorFamily.PseudoClass, "Matches an element that is the target of the (referring) URI", ":target") },
            { CssAdvancedSelectorType.Valid, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Valid, CssAdvancedSelectorFamily.PseudoClass, "Matches form controls whose contents satisfies the requirements of the constraint validation", ":valid") },
            { CssAdvancedSelectorType.Visited, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Visited, CssAdvancedSelectorFamily.PseudoClass, "Matches any link whose target the user agent has visited (whether or not it actually clicked this link)", ":visited") },
            { CssAdvancedSelectorType.Lang, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Lang, CssAdvancedSelectorFamily.PseudoClassFunction, "Matches any element with content in the specified human language", ":lang(language)") },
            { CssAdvancedSelectorType.Not, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.Not, CssAdvancedSelectorFamily.PseudoClassFunction, "Matches elements that do not match simple_selector", ":not(simple_selector)") },
            { CssAdvancedSelectorType.NthChild, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.NthChild, CssAdvancedSelectorFamily.PseudoClassFunction, "Matches any child element of its parent that is \"nth child\".", ":nth-child(condition)") },
            { CssAdvancedSelectorType.NthLastChild, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.NthLastChild, CssAdvancedSelectorFamily.PseudoClassFunction, "Matches any child element of its parent that is \"nth child\", counting from the last child.", ":nth-last-child(condition)") },
            { CssAdvancedSelectorType.NthLastOfType, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.NthLastOfType, CssAdvancedSelectorFamily.PseudoClassFunction, "Matches element that is the nth sibling of type E, counting from the last", ":nth-last-of-type(condition)") },
            { CssAdvancedSelectorType.NthOfType, new CssAdvancedSelectorMetadata(CssAdvancedSelectorType.NthOfType, CssAdvancedSelectorFamily.PseudoClassFunction, "Load element that is nth sibling of their parents of type E", ":nth-of-type(condition)") },
        };
        }
    }
}
