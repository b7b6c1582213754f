/*
 * Defines numeric vocabularies for describing CSS and HTML: the families and kinds of advanced CSS
 * selectors, CSS properties plus element properties set as attributes or text, HTML attributes
 * with the event handlers in one unbroken block of numbers, and HTML element categories and types.
 * The enums carry no behavior, so what matters is their numbers. Members given explicit values
 * keep those numbers whatever the line order. The two selector enums and the category enum are
 * numbered by position, so reordering or inserting members there changes their values.
 */
using System.Runtime.CompilerServices;
namespace Velvizo.CommonUI.Reference {
  #region enum CssAdvancedSelectorFamily
  /// <summary>
  /// Four families numbered 0 to 3 by position; a field of this type that is never set reads as
  /// Combinator (0), not as "no family".
  /// </summary>
  public enum CssAdvancedSelectorFamily {
    Combinator, PseudoElement, PseudoClass, PseudoClassFunction
  }
  #endregion
  #region enum CssAdvancedSelectorType
  /// <summary>
  /// Numbered implicitly from 0 in the order written: Multiple is 4, After 5, Active 10, Visited
  /// 39, Lang 40 and NthOfType 45. Inserting a member before Active would move Active to 11 and
  /// shift every later kind, so new kinds belong at the end unless every stored or compared number
  /// is updated too.
  /// </summary>
  public enum CssAdvancedSelectorType {
    /// <summary>
    /// In CSS terms the members run as combinators up to Multiple (0 to 4), pseudo-elements After
    /// to Selection (5 to 9), pseudo-classes Active to Visited (10 to 39) and functional
    /// pseudo-classes Lang to NthOfType (40 to 45), the same order as CssAdvancedSelectorFamily.
    /// </summary>
    AdjacentSibling, GeneralSibling, Child, Descendant, Multiple, After, Before
    , FirstLetter, FirstLine, Selection
    , Active, Checked, Default, Disabled, Empty, Enabled, First, FirstChild, FirstOfType, Focus, Hover, Indeterminate, InRange, Invalid, LastChild, LastOfType, Left, Link, OnlyChild, OnlyOfType, Optional, OutOfRange, ReadOnly, ReadWrite, Required, Right, Root, Target, Valid, Visited
    , Lang, Not, NthChild, NthLastChild, NthLastOfType, NthOfType
  }
  #endregion
  #region enum CssProperty
  /// <summary>
  /// CSS properties and element properties under explicit numbers, so the order of the lines does
  /// not affect any value, and a new member can go on any line as long as it takes an unused
  /// number.
  /// </summary>
  public enum CssProperty {
    /// <summary>
    /// Numbering starts at 3 and leaves 81, 93, 124, 136, 206, 208 and 211 unused, then jumps from
    /// Gap (247) to Abbr (300). Because nothing is 0, default(CssProperty) names no member, and
    /// Enum.IsDefined returns false for it and for any of the skipped values. With these numbers, a
    /// value from 3 to 247 is a CSS property and a value of 300 or more is an element property.
    /// </summary>
    Color = 3
    , Opacity = 4
    , BackgroundAttachment = 5
    , BackgroundBlendMode = 6
    , BackgroundColor = 7
    , BackgroundImage = 8
    , BackgroundPosition = 9
    , BackgroundRepeat = 10
    , BackgroundClip = 11
    , BackgroundOrigin = 12
    , BackgroundSize = 13
    , BorderBottomColor = 14
    , BorderBottomLeftRadius = 15
    , BorderBottomRightRadius = 16
    , BorderBottomStyle = 17
    , BorderBottomWidth = 18
    , BorderColor = 19
    , BorderImageOutset = 20
    , BorderImageRepeat = 21
    , BorderImageSlice = 22
    , BorderImageSource = 23
    , BorderImageWidth = 24
    , BorderLeftColor = 25
    , BorderLeftStyle = 26
    , BorderLeftWidth = 27
    , BorderRadius = 28
    , BorderRightColor = 29
    , BorderRightStyle = 30
    , BorderRightWidth = 31
    , BorderStyle = 32
    , BorderTopColor = 33
    , BorderTopLeftRadius = 34
    , BorderTopRightRadius = 35
    , BorderTopStyle = 36
    , BorderTopWidth = 37
    , BorderWidth = 38
    , BoxShadow = 39
    , Bottom = 40
    , Clear = 41
    , Display = 42
    , Float = 43
    , Height = 44
    , Left = 45
    , Margin = 46
    , MarginBottom = 47
    , MarginLeft = 48
    , MarginRight = 49
    , MarginTop = 50
    , MaxHeight = 51
    , MaxWidth = 52
    , MinHeight = 53
    , MinWidth = 54
    , Overflow = 55
    , OverflowX = 56
    , OverflowY = 57
    , Padding = 58
    , PaddingBottom = 59
    , PaddingLeft = 60
    , PaddingRight = 61
    , PaddingTop = 62
    , Position = 63
    , Right = 64
    , Top = 65
    , Visibility = 66
    , Width = 67
    , VerticalAlign = 68
    , Zindex = 69
    , AlignContent = 70
    , AlignItems = 71	
    , AlignSelf = 72
    , Flex = 73
    , FlexBasis = 74
    , FlexDirection = 75
    , FlexGrow = 76
    , FlexShrink = 77
    , FlexWrap = 78
    , JustifyContent = 79
    , Order = 80
    , LetterSpacing = 82
    , LineHeight = 83
    , OverflowWrap = 84
    , TextAlign = 85
    , TextAlignLast = 86
    , TextIndent = 87
    , TextJustify = 88
    , TextTransform = 89
    , WhiteSpace = 90
    , WordBreak = 91
    , WordSpacing = 92
    , TextDecoration = 94
    , TextDecorationColor = 95
    , TextDecorationLine = 96
    , TextDecorationStyle = 97
    , TextEmphasisColor = 98
    , TextEmphasisPosition = 99
    , TextEmphasisStyle = 100
    , TextShadow = 101
    , TextUnderlinePosition = 102
    , FontFamily = 103
    , FontSize = 104
    , FontSizeAdjust = 105
    , FontStretch = 106
    , FontStyle = 107
    , FontVariant = 108
    , FontWeight = 109
    , Direction = 110
    , UnicodeBidi = 111
    , WritingMode = 112
    , BorderCollapse = 113
    , BorderSpacing = 114
    , CaptionSide = 115
    , EmptyCells = 116
    , TableLayout = 117
    , CounterIncrement = 118
    , CounterReset = 119
    , ListStyle = 120
    , ListStyleImage = 121
    , ListStylePosition = 122
    , ListStyleType = 123
    , Perspective = 125
    , PerspectiveOrigin = 126
    , Transform = 127
    , TransformOrigin = 128
    , TransitionProperty = 129
    , TransitionDuration = 130
    , TransitionTimingFunction = 131
    , TransitionDelay = 132
    , BoxSizing = 133
    , Content = 134
    , Cursor = 135
    , OutlineColor = 137
    , OutlineOffset = 138
    , OutlineStyle = 139
    , OutlineWidth = 140
    , Resize = 141
    , TextOverflow = 142
    , BreakAfter = 143
    , BreakBefore = 144
    , BreakInside = 145
    , ColumnCount = 146
    , ColumnFill = 147
    , ColumnGap = 148
    , ColumnRuleColor = 149
    , ColumnRuleStyle = 150
    , ColumnRuleWidth = 151
    , ColumnSpan = 152
    , ColumnWidth = 153
    , PageBreakAfter = 154
    , PageBreakBefore = 155
    , PageBreakInside = 156
    , Filter = 157
    , UserSelect = 158
    , Src = 159
    , AnimationName = 160
    , AnimationDuration = 161
    , AnimationTimingFunction = 162
    , AnimationDelay = 163
    , AnimationIterationCount = 164
    , AnimationDirection = 165
    , AnimationFillMode = 166
    , AnimationPlayState = 167
    , ObjectFit = 168
    , Stroke = 169
    , StrokeDasharray = 170
    , StrokeDashoffset = 171
    , StrokeLinecap = 172
    , StrokeWidth = 173
    , Fill = 174
    , BackfaceVisibility = 175
    , All = 176
    , Animation = 177
    , Background = 178
    , Border = 179
    , BorderBottom = 180
    , BorderImage = 181
    , BorderLeft = 182
    , BorderRight = 183
    , BorderTop = 184
    , CaretColor = 185
    , ColumnRule = 186
    , Columns = 187
    , FlexFlow = 188
    , Font = 189
    , FontFeatureSettings = 190
    , FontKerning = 191
    , FontLanguageOverride = 192
    , FontSynthesis = 193
    , FontVariantAlternates = 194
    , FontVariantCaps = 195
    , FontVariantEastAsian = 196
    , FontVariantLigatures = 197
    , FontVariantNumeric = 198
    , FontVariantPosition = 199
    , Grid = 200
    , GridArea = 201
    , GridAutoColumns = 202
    , GridAutoFlow = 203
    , GridAutoRows = 204
    , GridColumn = 205
    , GridColumnStart = 207
    , GridRow = 209
    , GridRowEnd = 210
    , GridRowStart = 212
    , GridTemplate = 213
    , GridTemplateAreas = 214
    , GridTemplateColumns = 215
    , GridTemplateRows = 216
    , Hyphens = 217
    , ImageRendering = 218
    , Isolation = 219
    , LineBreak = 220
    , MixBlendMode = 221
    , Outline = 222
    , PointerEvents = 223
    , Quotes = 224
    , ScrollBehavior = 225
    , TabSize = 226
    , TextCombineUpright = 227
    , TextOrientation = 228
    , TransformStyle = 229
    , Widows = 230
    , RowGap = 231
    , GridColumnEnd = 232
    , ObjectPosition = 233
    , Orphans = 234
    , Transition = 235
    , JustifyItems = 236
    , TextRendering = 237
    , BackgroundPositionX = 238
    , BackgroundPositionY = 239
    , TextEmphasis = 240
    , Rotate = 241
    , Scale = 242
    , Translate = 243
    , BackdropFilter = 244
    , FontVariationSettings = 245
    , TouchAction = 246
    , Gap = 247
    // Element properties that the script reads and writes as attributes or text; they have no
    // CSS metadata, and GetCssCode gives their attribute name.
    , Abbr = 300, Accept = 301, AccessKey = 302, Alt = 303, Autocomplete = 304, Autofocus = 305, Autoplay = 306, Checked = 307
    , Class = 308, ColSpan = 309, Cols = 310, Contenteditable = 311, Controls = 312, CrossOrigin = 313, Crossorigin = 314, Decoding = 315
    , Dir = 316, Dirname = 317, Disabled = 318, Download = 319, Draggable = 320, FetchPriority = 321, Form = 322, FormAction = 323
    , FormEncType = 324, Headers = 325, Hidden = 326, Href = 327, HrefLanguage = 328, Is = 329, Itemprop = 330, Lang = 331
    , List = 332, Loop = 333, Max = 334, MaxLength = 335, Media = 336, Min = 337, Multiple = 338, Muted = 339
    , Name = 340, Nonce = 341, OnEvent = 342, Pattern = 343, Ping = 344, Placeholder = 345, Playsinline = 346, Poster = 347
    , Preload = 348, Readonly = 349, Rel = 350, Required = 351, ReversedList = 352, RowSpan = 353, Rows = 354, Scope = 355
    , Size = 356, Span = 357, Spellcheck = 358, Start = 359, Step = 360, Style = 361, Summary = 362, TabIndex = 363
    , Target = 364, Text = 365, Title = 366, Type = 367, Value = 368, Wrap = 369
  }
  #endregion
  #region enum HtmlAttribute
  /// <summary>
  /// Numbers run from 0 to 167 with no gaps. Every attribute from OnAbort (98) onward is an event
  /// handler, so with this numbering a check of value &gt;= HtmlAttribute.OnAbort picks out exactly
  /// the events up to OnWheel (167); the attributes after it (168 on) are not events.
  /// </summary>
  public enum HtmlAttribute {
    /// <summary>
    /// Attributes that are not events fill 0 to 97 in alphabetical order, and the events fill 98 to
    /// 167, also alphabetically. AllowFullScreen, FormNoValidate, PlaysInline and On sit past the
    /// events at 168 to 171. Telling an event apart by number therefore needs both ends of that
    /// range: OnClick (106) lies inside, Width (96) falls below, and AllowFullScreen (168) falls
    /// above. A new attribute that takes the next free number, 172, leaves every existing value and
    /// the event range unchanged.
    /// </summary>
    Accept = 0, AcceptCharset = 1, AccessKey = 2, Action = 3, Alt = 4
    , Async = 5, AutoComplete = 6, AutoFocus = 7, Autoplay = 8, Challenge = 9, Charset = 10, Checked = 11, Cite = 12, Class = 13, Cols = 14, ColSpan = 15, Content = 16, ContentEditable = 17, ContextMenu = 18, Controls = 19, Coords = 20
    , Data = 21, DataPrivate = 22, Datetime = 23, Default = 24, Defer = 25, Dir = 26, Dirname = 27, Disabled = 28, Download = 29, Draggable = 30, DropZone = 31
    , EncType = 32, For = 33, Form = 34, FormAction = 35, Headers = 36, Height = 37, Hidden = 38, High = 39, Href = 40, HRefLang = 41, HttpEquiv = 42
    , Id = 43, IsMap = 44, KeyType = 45, Kind = 46, Label = 47, Lang = 48, List = 49, Loop = 50, Low = 51
    , Max = 52, MaxLength = 53, Media = 54, Method = 55, Min = 56, Multiple = 57, Muted = 58
    , Name = 59, NoValidate = 60
    , Open = 61, Optimum = 62
    , Pattern = 63, Placeholder = 64, Poster = 65, Preload = 66
    , Readonly = 67, Rel = 68, Required = 69, Reversed = 70, Rows = 71, RowSpan = 72
    , Sandbox = 73, Scope = 74, Scoped = 75, Selected = 76, Shape = 77, Size = 78, Sizes = 79, Span = 80, SpellCheck = 81, Src = 82, SrcDoc = 83, SrcLang = 84, SrcSet = 85, Start = 86, Step = 87, Style = 88
    , TabIndex = 89, Target = 90, Title = 91, Translate = 92, Type = 93
    , UseMap = 94
    , Value = 95
    , Width = 96, Wrap = 97
    , OnAbort = 98, OnAfterPrint = 99, OnBeforePrint = 100, OnBeforeUnload = 101, OnBlur = 102
    , OnCanPlay = 103, OnCanPlayThrough = 104, OnChange = 105, OnClick = 106, OnContextMenu = 107, OnCopy = 108, OnCueChange = 109, OnCut = 110
    , OnDblClick = 111, OnDrag = 112, OnDragEnd = 113, OnDragEnter = 114, OnDragLeave = 115, OnDragOver = 116, OnDragStart = 117, OnDrop = 118, OnDurationChange = 119
    , OnEmptied = 120, OnEnded = 121, OnError = 122
    , OnFocus = 123
    , OnHashChange = 124
    , OnInput = 125, OnInvalid = 126
    , OnKeyDown = 127, OnKeyPress = 128, OnKeyUp = 129
    , OnLoad = 130, OnLoadedData = 131, OnLoadedMetadata = 132, OnLoadStart = 133
    , OnMouseDown = 134, OnMouseMove = 135, OnMouseOut = 136, OnMouseOver = 137, OnMouseUp = 138, OnMouseWheel = 139
    , OnOffline = 140, OnOnline = 141
    , OnPageHide = 142, OnPageShow = 143, OnPaste = 144, OnPause = 145, OnPlay = 146, OnPlaying = 147, OnPopState = 148, OnProgress = 149
    , OnRateChange = 150, OnReset = 151, OnResize = 152
    , OnScroll = 153, OnSeeked = 154, OnSeeking = 155, OnSelect = 156, OnShow = 157, OnStalled = 158, OnStorage = 159, OnSubmit = 160, OnSuspend = 161
    , OnTimeUpdate = 162, OnToggle = 163
    , OnUnload = 164
    , OnVolumeChange = 165
    , OnWaiting = 166
    , OnWheel = 167
    , AllowFullScreen = 168, FormNoValidate = 169, PlaysInline = 170, On = 171
  }
  #endregion
  #region enum HtmlElementCategory
  /// <summary>
  /// Ten categories numbered 0 to 9 by position, so inserting or reordering members changes their
  /// numbers. A field of this type that is never set reads as Metadata (0), because no member
  /// stands for "no category".
  /// </summary>
  public enum HtmlElementCategory {
    Metadata, Sectioning, Text, InlineText, Embedded, Scripting, Demarcating, Table, Forms, Interactive
  }
  #endregion
  #region enum HtmlElementType
  /// <summary>
  /// Element types with explicit values from 0 to 112 and no gaps. The default value, Body (0), is
  /// a real element, so the value alone cannot tell an unset field apart from Body.
  /// </summary>
  public enum HtmlElementType {
    /// <summary>
    /// Each run holds consecutive numbers for related elements: for example, the table run is
    /// Caption (80) to Tr (89) and the form run is Button (90) to Textarea (103). Svg, Component,
    /// Element and Iframe follow one by one at 109 to 112. A new type given 113 keeps every
    /// existing value, while giving one a number inside a run would mean renumbering everything
    /// after it, since no numbers there are free.
    /// </summary>
    Body = 0, Base = 1, Head = 2, Link = 3, Meta = 4, Style = 5, Title = 6
    , Address = 7, Article = 8, Aside = 9, Footer = 10, H1 = 11, H2 = 12, H3 = 13, H4 = 14, H5 = 15, H6 = 16, Header = 17, Hgroup = 18, Nav = 19, Section = 20
    , Blockquote = 21, Dd = 22, Div = 23, Dl = 24, Dt = 25, Figcaption = 26, Figure = 27, Hr = 28, Li = 29, Main = 30, Ol = 31, P = 32, Pre = 33, Ul = 34
    , Anchor = 35, Abbr = 36, B = 37, Bdi = 38, Bdo = 39, Br = 40, Cite = 41, Code = 42, Data = 43, Dfn = 44, Em = 45, I = 46, Kbd = 47, Mark = 48, Q = 49, Rp = 50, Rt = 51, Rtc = 52, Ruby = 53, S = 54, Samp = 55, Small = 56, Span = 57, Strong = 58, Sub = 59, Sup = 60, Time = 61, U = 62, Var = 63, Wbr = 64
    , Area = 65, Audio = 66, Img = 67, Map = 68, Track = 69, Video = 70
    , Embed = 71, Object = 72, Param = 73, Source = 74
    , Canvas = 75, Noscript = 76, Script = 77
    , Del = 78, Ins = 79
    , Caption = 80, Col = 81, Colgroup = 82, Table = 83, Tbody = 84, Td = 85, Tfoot = 86, Th = 87, Thead = 88, Tr = 89
    , Button = 90, Datalist = 91, Fieldset = 92, Form = 93, Input = 94, Label = 95, Legend = 96, Meter = 97, Optgroup = 98, Option = 99, Output = 100, Progress = 101, Select = 102, Textarea = 103
    , Details = 104, Dialog = 105, Menu = 106, Menuitem = 107, Summary = 108
    , Svg = 109
    , Component = 110
    , Element = 111
    , Iframe = 112
  }
  #endregion
}
