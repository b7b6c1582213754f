/*
 * Builds and queries static lookup tables that describe HTML elements, attributes and CSS-style
 * properties. The Load methods derive these tables from _elements, _attributes and _properties, so
 * those must be filled before the Load methods run. LoadCssIndex must run only once, because it
 * adds into a dictionary that the static constructor creates. Each public static query first calls
 * CheckPopulateStaticReference and then reads a table, while the instance accessors read the same
 * static fields directly. Element metadata is filled in place: PopulateElement sets each element's
 * text property and allowed-property set, and ElementContainsAttribute combines that set with the
 * global set.
 */
using System.Collections.Generic;

namespace Velvizo.CommonUI.Reference;
public sealed partial class HtmlReference
{
    /// <summary>
    /// Assigns a fresh map from each element's Code, upper-cased with the invariant culture, back
    /// to its HtmlElementType. Dictionary.Add throws ArgumentException when two codes become equal
    /// after upper-casing, for example "td" and "TD" both becoming "TD".
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void LoadTagToType()
    {

        _tagToType = new Dictionary<string, HtmlElementType>();
        foreach (var item in _elements)
        {
            _tagToType.Add(item.Value.Code.ToUpperInvariant(), item.Key);
        }
    }

    /// <summary>
    /// Fills the shared global set, then each element's own set and text property. The second step
    /// indexes _elements directly, so every element type it names must already have metadata.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void LoadElementProperties()
    {
        PopulateGlobalProperties();
        PopulateElementProperties();
    }

    /// <summary>
    /// The collection initializer calls HashSet.Add, which returns false rather than throwing on a
    /// repeat, so an attribute listed twice is kept once.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void LoadFlagAttributes()
    {
        // Every listed attribute must already be in _attributes or the indexer throws during load;
        // IsFlagAttribute ignores case, as compiled code asks with lower-cased attribute names.
        _flagAttributes = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
        {
            _attributes[HtmlAttribute.AllowFullScreen],
            _attributes[HtmlAttribute.Async],
            _attributes[HtmlAttribute.AutoFocus],
            _attributes[HtmlAttribute.Autoplay],
            _attributes[HtmlAttribute.Checked],
            _attributes[HtmlAttribute.Controls],
            _attributes[HtmlAttribute.Default],
            _attributes[HtmlAttribute.Defer],
            _attributes[HtmlAttribute.Disabled],
            _attributes[HtmlAttribute.FormNoValidate],
            _attributes[HtmlAttribute.IsMap],
            _attributes[HtmlAttribute.Loop],
            _attributes[HtmlAttribute.Multiple],
            _attributes[HtmlAttribute.Muted],
            _attributes[HtmlAttribute.NoValidate],
            _attributes[HtmlAttribute.Open],
            _attributes[HtmlAttribute.PlaysInline],
            _attributes[HtmlAttribute.Readonly],
            _attributes[HtmlAttribute.Required],
            _attributes[HtmlAttribute.Reversed],
            _attributes[HtmlAttribute.Selected]
        };
    }

    /// <summary>
    /// Unlike the other Load methods, this one does not create its dictionary; it adds into the
    /// _cssIndex that the static constructor built. A second call would re-add the same keys, and
    /// Add would throw.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void LoadCssIndex()
    {
        foreach (var item in _properties)
        {
            // Keyed by CssCode, so TryGetCssProperty with that code returns item.Key. Two
            // properties sharing a CssCode make Add throw during load.
            _cssIndex.Add(item.Value.CssCode, item.Key);
        }
    }

    /// <summary>
    /// Maps exactly three attribute codes, those of Class, On and For, to the CSS codes of
    /// CssProperty.Class, OnEvent and Target. Add throws if two of those attribute codes are equal.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void LoadCssSynonyms()
    {
        _cssSynonyms = new Dictionary<string, string>
        {
            {_attributes[HtmlAttribute.Class], CssProperty.Class.GetCssCode()},
            {_attributes[HtmlAttribute.On], CssProperty.OnEvent.GetCssCode()},
            {_attributes[HtmlAttribute.For], CssProperty.Target.GetCssCode()}
        };
    }

    /// <summary>
    /// Example: the attribute code of HtmlAttribute.For comes back as CssProperty.Target's CSS
    /// code, and any name not among the three synonyms is returned unchanged. The lookup is
    /// case-sensitive, a null name throws ArgumentNullException, and this method does not call
    /// CheckPopulateStaticReference, so _cssSynonyms must already be built.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string GetCssNormalizedName(string name)
    {
        if (_cssSynonyms.TryGetValue(name, out string normalized))
        {
            return normalized;
        }

        return name;
    }

    /// <summary>
    /// Holds the CSS codes accepted on every element. ElementContainsAttribute checks this set
    /// before any per-element set. It uses the default string comparer, so a match needs the exact
    /// case.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void PopulateGlobalProperties()
    {
        _globalProperties = new HashSet<string>
        {
            CssProperty.AccessKey.GetCssCode(),
            CssProperty.Contenteditable.GetCssCode(),
            CssProperty.Dir.GetCssCode(),
            CssProperty.Draggable.GetCssCode(),
            CssProperty.Hidden.GetCssCode(),
            CssProperty.Is.GetCssCode(),
            CssProperty.Itemprop.GetCssCode(),
            CssProperty.Lang.GetCssCode(),
            CssProperty.Nonce.GetCssCode(),
            CssProperty.Spellcheck.GetCssCode(),
            CssProperty.Style.GetCssCode(),
            CssProperty.TabIndex.GetCssCode(),
            CssProperty.Title.GetCssCode(),
            CssProperty.Translate.GetCssCode()
        };
    }

    /// <summary>
    /// For each call, the second argument is the code that ElementHasTextProperty matches, with
    /// string.Empty for elements that take no text content. The set lists the properties that
    /// element accepts beyond the global ones. Element types not named here keep whatever metadata
    /// they already had, which is why ElementHasNonGlobalAttribute tolerates a null Properties.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void PopulateElementProperties()
    {
        PopulateElement(HtmlElementType.Anchor, CssProperty.Text.GetCssCode(), new HashSet<string>
        {
            CssProperty.Download.GetCssCode(),
            CssProperty.Href.GetCssCode(),
            CssProperty.HrefLanguage.GetCssCode(),
            CssProperty.Ping.GetCssCode(),
            CssProperty.Rel.GetCssCode(),
            CssProperty.Target.GetCssCode(),
            CssProperty.Type.GetCssCode()
        });

        PopulateElement(HtmlElementType.Button, CssProperty.Text.GetCssCode(), new HashSet<string>
        {
            CssProperty.Autofocus.GetCssCode(),
            CssProperty.Disabled.GetCssCode(),
            CssProperty.Name.GetCssCode(),
            CssProperty.Value.GetCssCode()
        });
        PopulateElement(HtmlElementType.Table, string.Empty, new HashSet<string>
        {
            CssProperty.Summary.GetCssCode()
        });
        // The type-only overload gives an empty text property and an empty set, so for Tr only
        // global properties pass ElementContainsAttribute.
        PopulateElement(HtmlElementType.Tr);
        PopulateElement(HtmlElementType.Th, CssProperty.Text.GetCssCode(), new HashSet<string>
        {
            CssProperty.Abbr.GetCssCode(),
            CssProperty.ColSpan.GetCssCode(),
            CssProperty.Headers.GetCssCode(),
            CssProperty.RowSpan.GetCssCode(),
            CssProperty.Scope.GetCssCode()
        });

        PopulateElement(HtmlElementType.Td, CssProperty.Text.GetCssCode(), new HashSet<string>
        {
            CssProperty.ColSpan.GetCssCode(),
            CssProperty.Headers.GetCssCode(),
            CssProperty.RowSpan.GetCssCode()
        });

        PopulateElement(HtmlElementType.Caption, CssProperty.Text.GetCssCode());

        PopulateElement(HtmlElementType.Colgroup, string.Empty, new HashSet<string>
        {
            CssProperty.Span.GetCssCode()
        });

        PopulateElement(HtmlElementType.Col);
        PopulateElement(HtmlElementType.Thead);
        PopulateElement(HtmlElementType.Tbody);
        PopulateElement(HtmlElementType.Tfoot);
        PopulateElement(HtmlElementType.Header);
        PopulateElement(HtmlElementType.Nav);
        PopulateElement(HtmlElementType.Section);
        PopulateElement(HtmlElementType.Aside);
        PopulateElement(HtmlElementType.Footer);
        PopulateElement(HtmlElementType.Article);
        PopulateElement(HtmlElementType.Figure);
        PopulateElement(HtmlElementType.Figcaption, CssProperty.Text.GetCssCode());
        PopulateElement(HtmlElementType.Ul);
        PopulateElement(HtmlElementType.Li, CssProperty.Text.GetCssCode(), new HashSet<string>
        {
            CssProperty.Value.GetCssCode()
        });

        PopulateElement(HtmlElementType.Ol, string.Empty, new HashSet<string>
        {
            CssProperty.ReversedList.GetCssCode(),
            CssProperty.Start.GetCssCode(),
            CssProperty.Type.GetCssCode()
        });

        PopulateElement(HtmlElementType.Div);
        PopulateElement(HtmlElementType.Span, CssProperty.Text.GetCssCode());
        PopulateElement(HtmlElementType.P, CssProperty.Text.GetCssCode());
        PopulateElement(HtmlElementType.Em, CssProperty.Text.GetCssCode());
        PopulateElement(HtmlElementType.Strong, CssProperty.Text.GetCssCode());
        PopulateElement(HtmlElementType.Mark, CssProperty.Text.GetCssCode());
        PopulateElement(HtmlElementType.B, CssProperty.Text.GetCssCode());
        PopulateElement(HtmlElementType.I, CssProperty.Text.GetCssCode());
        PopulateElement(HtmlElementType.Code, CssProperty.Text.GetCssCode());
        PopulateElement(HtmlElementType.Samp, CssProperty.Text.GetCssCode());
        PopulateElement(HtmlElementType.Kbd, CssProperty.Text.GetCssCode());
        PopulateElement(HtmlElementType.Var, CssProperty.Text.GetCssCode());

        // Img and Input both list Alt, Height, Src and Width, but each call builds its own
        // HashSet, so editing one element's set never changes another's.
        PopulateElement(HtmlElementType.Img, string.Empty, new HashSet<string>
        {
            CssProperty.Alt.GetCssCode(),
            CssProperty.Height.GetCssCode(),
            CssProperty.CrossOrigin.GetCssCode(),
            CssProperty.Decoding.GetCssCode(),
            CssProperty.Src.GetCssCode(),
            CssProperty.FetchPriority.GetCssCode(),
            CssProperty.Width.GetCssCode()
        });

        PopulateElement(HtmlElementType.Input, string.Empty, new HashSet<string>
        {
            CssProperty.Accept.GetCssCode(),
            CssProperty.Alt.GetCssCode(),
            CssProperty.Autocomplete.GetCssCode(),
            CssProperty.Autofocus.GetCssCode(),
            CssProperty.Checked.GetCssCode(),
            CssProperty.Dirname.GetCssCode(),
            CssProperty.Disabled.GetCssCode(),
            CssProperty.Form.GetCssCode(),
            CssProperty.FormAction.GetCssCode(),
            CssProperty.FormEncType.GetCssCode(),
            CssProperty.Height.GetCssCode(),
            CssProperty.List.GetCssCode(),
            CssProperty.Max.GetCssCode(),
            CssProperty.MaxLength.GetCssCode(),
            CssProperty.Min.GetCssCode(),
            CssProperty.Multiple.GetCssCode(),
            CssProperty.Name.GetCssCode(),
            CssProperty.Pattern.GetCssCode(),
            CssProperty.Placeholder.GetCssCode(),
            CssProperty.Readonly.GetCssCode(),
            CssProperty.Required.GetCssCode(),
            CssProperty.Size.GetCssCode(),
            CssProperty.Src.GetCssCode(),
            CssProperty.Step.GetCssCode(),
            CssProperty.Type.GetCssCode(),
            CssProperty.Value.GetCssCode(),
            CssProperty.Width.GetCssCode()
        });

        PopulateElement(HtmlElementType.Textarea, string.Empty, new HashSet<string>
        {
            CssProperty.Autofocus.GetCssCode(),
            CssProperty.Cols.GetCssCode(),
            CssProperty.Dirname.GetCssCode(),
            CssProperty.Disabled.GetCssCode(),
            CssProperty.MaxLength.GetCssCode(),
            CssProperty.Placeholder.GetCssCode(),
            CssProperty.Readonly.GetCssCode(),
            CssProperty.Required.GetCssCode(),
            CssProperty.Rows.GetCssCode(),
            CssProperty.Wrap.GetCssCode(),
            CssProperty.Value.GetCssCode()
        });

        PopulateElement(HtmlElementType.Select, string.Empty, new HashSet<string>
        {
            CssProperty.Autofocus.GetCssCode(),
            CssProperty.Disabled.GetCssCode(),
            CssProperty.Multiple.GetCssCode(),
            CssProperty.Size.GetCssCode(),
            CssProperty.Value.GetCssCode()
        });

        PopulateElement(HtmlElementType.Video, string.Empty, new HashSet<string>
        {
            CssProperty.Autoplay.GetCssCode(),
            CssProperty.Controls.GetCssCode(),
            CssProperty.Crossorigin.GetCssCode(),
            CssProperty.Media.GetCssCode(),
            CssProperty.Height.GetCssCode(),
            CssProperty.Loop.GetCssCode(),
            CssProperty.Muted.GetCssCode(),
            CssProperty.Playsinline.GetCssCode(),
            CssProperty.Poster.GetCssCode(),
            CssProperty.Preload.GetCssCode(),
            CssProperty.Src.GetCssCode(),
            CssProperty.Width.GetCssCode()
        });
    }

    /// <summary>
    /// Overwrites both fields on the metadata fetched for type; calling it again for the same type
    /// keeps only the last values. A type missing from _elements makes the indexer throw
    /// KeyNotFoundException during load.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void PopulateElement(HtmlElementType type, string textProperty, HashSet<string> set)
    {
        HtmlElementMetadata meta = _elements[type];
        meta.TextContentProperty = textProperty;
        meta.Properties = set;
    }

    /// <summary>
    /// A new empty set is built per call rather than one shared instance, so sets stay independent
    /// per element.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void PopulateElement(HtmlElementType type, string textProperty)
    {
        PopulateElement(type, textProperty, new HashSet<string>());
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void PopulateElement(HtmlElementType type)
    {
        PopulateElement(type, string.Empty, new HashSet<string>());
    }

    /// <summary>
    /// Returns null for a property with no metadata, whereas GetAttributeCode and GetElementCode
    /// use the indexer and throw KeyNotFoundException for an unknown key.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static string GetPropertyCode(CssProperty property)
    {
        return _properties.TryGetValue(property, out CssPropertyMetadata meta) ? meta.CssCode : null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string GetAttributeCode(HtmlAttribute property)
    {
        return _attributes[property];
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string GetElementCode(HtmlElementType type)
    {
        return _elements[type].Code;
    }

    /// <summary>
    /// Returns the shared table itself behind a read-only interface; no copy is made here, so
    /// callers see the same entries the queries read.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public IReadOnlyDictionary<HtmlElementType, HtmlElementMetadata> GetElements()
    {
        return _elements;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public IReadOnlyDictionary<HtmlElementCategory, HtmlElementCategoryMetadata> GetElementCategories()
    {
        return _elementCategories;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public IReadOnlyDictionary<CssAdvancedSelectorType, CssAdvancedSelectorMetadata> GetAdvancedSelectors()
    {
        return _selectors;
    }

    /// <summary>
    /// The CssCode values in this table are the same strings LoadCssIndex used as keys in
    /// _cssIndex.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public IReadOnlyDictionary<CssProperty, CssPropertyMetadata> GetCssProperties()
    {
        return _properties;
    }

    /// <summary>
    /// Exposes the global set as a plain sequence of CSS codes in HashSet order, which is not the
    /// order they were listed.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public IEnumerable<string> GetGlobalProperties()
    {
        return _globalProperties;
    }

    /// <summary>
    /// Keys were upper-cased but the dictionary compares exactly. For an element whose Code is
    /// "div", passing "DIV" finds it, while "div" returns false and leaves type at its default
    /// value.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static bool GetTagElementType(string tagName, out HtmlElementType type)
    {
        CheckPopulateStaticReference();
        return _tagToType.TryGetValue(tagName, out type);
    }

    /// <summary>
    /// The global set is checked first and short-circuits. For example, Title's code is true for
    /// Div, while Href's code is true only for elements whose own set lists it, here Anchor.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static bool ElementContainsAttribute(HtmlElementType elementType, string attribute)
    {
        CheckPopulateStaticReference();
        return _globalProperties.Contains(attribute) || ElementHasNonGlobalAttribute(elementType, attribute);
    }

    /// <summary>
    /// Returns false when the type has no metadata or its Properties was never assigned, instead of
    /// throwing.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool ElementHasNonGlobalAttribute(HtmlElementType elementType, string attribute)
    {
        return _elements.TryGetValue(elementType, out HtmlElementMetadata meta) && meta.Properties != null && meta.Properties.Contains(attribute);
    }

    /// <summary>
    /// Uses ordinal string equality. For Div, set up with string.Empty, passing "" returns true,
    /// and null returns false.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static bool ElementHasTextProperty(HtmlElementType elementType, string property)
    {
        CheckPopulateStaticReference();
        return _elements.TryGetValue(elementType, out HtmlElementMetadata meta) && meta.TextContentProperty == property;
    }

    /// <summary>
    /// Only attributes listed in LoadFlagAttributes report true; any other attribute code, known or
    /// not, gives false.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static bool IsFlagAttribute(string attribute)
    {
        CheckPopulateStaticReference();
        return _flagAttributes.Contains(attribute);
    }

    /// <summary>
    /// Matching is case-sensitive on the exact CssCode. On a miss, property is set to its default
    /// value and false is returned, and a null name throws ArgumentNullException.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static bool TryGetCssProperty(string propertyName, out CssProperty property)
    {
        CheckPopulateStaticReference();
        return _cssIndex.TryGetValue(propertyName, out property);
    }

    /// <summary>
    /// Runs once, before the first use of any static member. _cssIndex is the only lookup table
    /// created here; the others stay null until their Load methods assign them, which is why each
    /// public static query calls CheckPopulateStaticReference first.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static HtmlReference()
    {
        _cssIndex = new Dictionary<string, CssProperty>();
        _loaded = false;
        _lockObject = new object();
    }
}
