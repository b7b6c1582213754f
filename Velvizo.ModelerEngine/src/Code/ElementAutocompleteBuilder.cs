/*
 * Fills a shared, sorted name-to-kind set with autocomplete suggestions for the members of an HTML
 * element, given an element identifier. Build resolves the identifier to an element type and its
 * metadata, then asks a FreeTextDetector what kind of text sits at the cursor. An event-name
 * position gets only the element's events. A regular position gets element properties, global
 * properties, the text content property and library methods, and any other section adds nothing.
 */
using System.Collections.Generic;
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Compilers;
using Velvizo.Execution.Services;

namespace Velvizo.ModelerEngine.Code
{
    internal sealed class ElementAutocompleteBuilder
    {
        private readonly string _source;
        private readonly int _position;
        private readonly Dictionary<string, HtmlElementType> _elements;
        /// <summary>
        /// Owned by the caller and filled in place; the SortedDictionary keeps suggestions in
        /// alphabetical order.
        /// </summary>
        private readonly SortedDictionary<string, AutocompleteEntryType> _set;

        private HtmlElementMetadata _meta;
        private HtmlElementType _elementType;

        public ElementAutocompleteBuilder(string source, int position, Dictionary<string, HtmlElementType> elements, SortedDictionary<string,AutocompleteEntryType> set)
        {
            _source = source;
            _position = position;
            _elements = elements;
            _set = set;
        }

        public void Build(string segment)
        {
            // Must run first because it sets _elementType and _meta, which every Add method uses.
            // A segment missing from _elements throws KeyNotFoundException.
            InitializeBuild(segment);
            
            var detector = new FreeTextDetector(_source, _position);
            var sectionType = detector.GetCurrentSectionType();

            if (sectionType == TextSectionType.EventName)
                AddElementEvents();
            else if (sectionType == TextSectionType.Regular)
                AddRegularElementMembers();
        }

        private void AddElementEvents()
        {
            var events = ElementEventNames.PopulateEventNames(_elementType);

            foreach (var memberName in events)
                AddEntry(memberName, AutocompleteEntryType.ElementEvent);
        }

        private void AddRegularElementMembers()
        {
            // Order matters because AddEntry keeps the first kind added for a name, so an element
            // property shadows a method with the same name.
            AddElementSpecificProperties();
            AddGlobalProperties();
            AddTextPropertyIfAvailable();
            AddElementMethods();
        }
        
        private void InitializeBuild(string segment)
        {
            var reference = new HtmlReference();
            _elementType = _elements[segment];
            var dictionary = reference.GetElements();
            _meta = dictionary[_elementType];
        }
        
        private void AddElementSpecificProperties()
        {
            if (_meta.Properties != null)
            {
                foreach (var memberName in _meta.Properties)
                    AddEntry(memberName, AutocompleteEntryType.ElementProperty);
            }
        }

        private void AddGlobalProperties()
        {
            var reference = new HtmlReference();
            var propertyNames = reference.GetGlobalProperties();

            foreach (var propertyName in propertyNames)
                AddEntry(propertyName, AutocompleteEntryType.ElementProperty);
        }

        private void AddTextPropertyIfAvailable()
        {
            if (!string.IsNullOrWhiteSpace(_meta.TextContentProperty))
            {
                if (!_set.ContainsKey(_meta.TextContentProperty))
                    AddEntry(_meta.TextContentProperty, AutocompleteEntryType.ElementProperty);
            }
        }
        
        private void AddElementMethods()
        {
            var reference = StandardLibraryMetadata.GetInstance();
            // Element types without library metadata get no element-specific methods; global
            // library calls are still added.
            if (reference.Elements.TryGetValue(_elementType, out LibraryMetadata element))
            {
                foreach (var entry in element.Calls)
                    AddEntry(entry.Key, entry.Value.EntryType);
            }
            var global = reference.Libraries[Base.LibraryNames.Global];
            foreach (var entry in global.Calls)
                AddEntry(entry.Key, entry.Value.EntryType);
        }

        private void AddEntry(string name, AutocompleteEntryType type)
        {
            // Duplicates are skipped rather than overwritten, which also keeps any entries the
            // caller put in the set before Build.
            if(!_set.ContainsKey(name))
                _set.Add(name, type);
        }
    }
}
