/*
 * Builds the static lookup table that maps each CssProperty enum value to a CssPropertyMetadata
 * record holding the property's CSS name, its initial-value text and a reference-page address.
 * LoadProperties works in two phases. A dictionary collection initializer creates the main set of
 * entries and assigns it to the shared static field _properties. A run of AddPropertyMetadata
 * calls then supplies further properties using the same four values without repeating the key.
 * Code that reads _properties depends on LoadProperties having run first, and the second phase
 * depends on the first having already assigned the field.
 */
using System.Collections.Generic;

namespace Velvizo.CommonUI.Reference
{
    public sealed partial class HtmlReference
    {
        #region Static Methods

        /// <summary>
        /// The attribute stops the JIT from inlining LoadProperties into its caller, so this very
        /// large body is compiled as a method of its own, and only when it is first called. The
        /// method takes no arguments and returns nothing; its whole effect goes through _properties
        /// and the AddPropertyMetadata calls. Calling it again builds a fresh dictionary and
        /// replaces whatever _properties held before, including anything added after an earlier
        /// run.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void LoadProperties()
        {
            // The collection initializer calls Dictionary.Add once per braced pair, and
            // _properties is assigned only after every Add has succeeded. A repeated key throws
            // ArgumentException and leaves _properties as it was. Each pair passes the enum value
            // twice, as the key and as the first constructor argument, and the two must match.
            // Otherwise a lookup would return another property's record: looking up
            // CssProperty.Margin must yield the record named "margin" with default "0". Lookup is
            // hashed by key, so the order of the entries does not matter. None of the keys passed
            // in the calls below also appears here.
            _properties = new Dictionary<CssProperty, CssPropertyMetadata>
            {
                {
                    CssProperty.AlignContent,
                    new CssPropertyMetadata(CssProperty.AlignContent, "align-content", "normal",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/align-content")
                },
                {
                    CssProperty.AlignItems,
                    new CssPropertyMetadata(CssProperty.AlignItems, "align-items", "normal",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/align-items")
                },
                {
                    CssProperty.AlignSelf,
                    new CssPropertyMetadata(CssProperty.AlignSelf, "align-self", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/align-self")
                },
                {
                    CssProperty.BackgroundAttachment,
                    new CssPropertyMetadata(CssProperty.BackgroundAttachment, "background-attachment", "scroll",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/background-attachment")
                },
                {
                    CssProperty.BackgroundBlendMode,
                    new CssPropertyMetadata(CssProperty.BackgroundBlendMode, "background-blend-mode", "normal",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/background-blend-mode")
                },
                {
                    CssProperty.BackgroundClip,
                    new CssPropertyMetadata(CssProperty.BackgroundClip, "background-clip", "border-box",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/background-clip")
                },
                {
                    CssProperty.BackgroundColor,
                    new CssPropertyMetadata(CssProperty.BackgroundColor, "background-color", "transparent",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/background-color")
                },
                {
                    CssProperty.BackgroundImage,
                    new CssPropertyMetadata(CssProperty.BackgroundImage, "background-image", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/background-image")
                },
                {
                    CssProperty.BackgroundOrigin,
                    new CssPropertyMetadata(CssProperty.BackgroundOrigin, "background-origin", "padding-box",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/background-origin")
                },
                {
                    CssProperty.BackgroundPosition,
                    new CssPropertyMetadata(CssProperty.BackgroundPosition, "background-position", "0% 0%",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/background-position")
                },
                {
                    CssProperty.BackgroundRepeat,
                    new CssPropertyMetadata(CssProperty.BackgroundRepeat, "background-repeat", "repeat",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/background-repeat")
                },
                {
                    CssProperty.BackgroundSize,
                    new CssPropertyMetadata(CssProperty.BackgroundSize, "background-size", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/background-size")
                },
                {
                    CssProperty.BorderBottomColor,
                    new CssPropertyMetadata(CssProperty.BorderBottomColor, "border-bottom-color", "currentcolor",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-bottom-color")
                },
                {
                    CssProperty.BorderBottomLeftRadius,
                    new CssPropertyMetadata(CssProperty.BorderBottomLeftRadius, "border-bottom-left-radius", "0",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-bottom-left-radius")
                },
                {
                    CssProperty.BorderBottomRightRadius,
                    new CssPropertyMetadata(CssProperty.BorderBottomRightRadius, "border-bottom-right-radius", "0",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-bottom-right-radius")
                },
                {
                    CssProperty.BorderBottomStyle,
                    new CssPropertyMetadata(CssProperty.BorderBottomStyle, "border-bottom-style", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-bottom-style")
                },
                {
                    CssProperty.BorderBottomWidth,
                    new CssPropertyMetadata(CssProperty.BorderBottomWidth, "border-bottom-width", "medium",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-bottom-width")
                },
                {
                    CssProperty.BorderCollapse,
                    new CssPropertyMetadata(CssProperty.BorderCollapse, "border-collapse", "separate",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-collapse")
                },
                {
                    CssProperty.BorderColor,
                    new CssPropertyMetadata(CssProperty.BorderColor, "border-color", "currentcolor",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-color")
                },
                {
                    CssProperty.BorderImageOutset,
                    new CssPropertyMetadata(CssProperty.BorderImageOutset, "border-image-outset", "0",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-image-outset")
                },
                {
                    CssProperty.BorderImageRepeat,
                    new CssPropertyMetadata(CssProperty.BorderImageRepeat, "border-image-repeat", "stretch",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-image-repeat")
                },
                {
                    CssProperty.BorderImageSlice,
                    new CssPropertyMetadata(CssProperty.BorderImageSlice, "border-image-slice", "100%",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-image-slice")
                },
                {
                    CssProperty.BorderImageSource,
                    new CssPropertyMetadata(CssProperty.BorderImageSource, "border-image-source", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-image-source")
                },
                {
                    CssProperty.BorderImageWidth,
                    new CssPropertyMetadata(CssProperty.BorderImageWidth, "border-image-width", "1",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-image-width")
                },
                {
                    CssProperty.BorderLeftColor,
                    new CssPropertyMetadata(CssProperty.BorderLeftColor, "border-left-color", "currentcolor",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-left-color")
                },
                {
                    CssProperty.BorderLeftStyle,
                    new CssPropertyMetadata(CssProperty.BorderLeftStyle, "border-left-style", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-left-style")
                },
                {
                    CssProperty.BorderLeftWidth,
                    new CssPropertyMetadata(CssProperty.BorderLeftWidth, "border-left-width", "medium",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-left-width")
                },
                {
                    CssProperty.BorderRadius,
                    new CssPropertyMetadata(CssProperty.BorderRadius, "border-radius", "0",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-radius")
                },
                {
                    CssProperty.BorderRightColor,
                    new CssPropertyMetadata(CssProperty.BorderRightColor, "border-right-color", "currentcolor",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-right-color")
                },
                {
                    CssProperty.BorderRightStyle,
                    new CssPropertyMetadata(CssProperty.BorderRightStyle, "border-right-style", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-right-style")
                },
                {
                    CssProperty.BorderRightWidth,
                    new CssPropertyMetadata(CssProperty.BorderRightWidth, "border-right-width", "medium",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-right-width")
                },
                {
                    CssProperty.BorderSpacing,
                    new CssPropertyMetadata(CssProperty.BorderSpacing, "border-spacing", "0",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-spacing")
                },
                {
                    CssProperty.BorderStyle,
                    new CssPropertyMetadata(CssProperty.BorderStyle, "border-style", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-style")
                },
                {
                    CssProperty.BorderTopColor,
                    new CssPropertyMetadata(CssProperty.BorderTopColor, "border-top-color", "currentcolor",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-top-color")
                },
                {
                    CssProperty.BorderTopLeftRadius,
                    new CssPropertyMetadata(CssProperty.BorderTopLeftRadius, "border-top-left-radius", "0",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-top-left-radius")
                },
                {
                    CssProperty.BorderTopRightRadius,
                    new CssPropertyMetadata(CssProperty.BorderTopRightRadius, "border-top-right-radius", "0",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-top-right-radius")
                },
                {
                    CssProperty.BorderTopStyle,
                    new CssPropertyMetadata(CssProperty.BorderTopStyle, "border-top-style", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-top-style")
                },
                {
                    CssProperty.BorderTopWidth,
                    new CssPropertyMetadata(CssProperty.BorderTopWidth, "border-top-width", "medium",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-top-width")
                },
                {
                    CssProperty.BorderWidth,
                    new CssPropertyMetadata(CssProperty.BorderWidth, "border-width", "medium",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/border-width")
                },
                {
                    CssProperty.Bottom,
                    new CssPropertyMetadata(CssProperty.Bottom, "bottom", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/bottom")
                },
                {
                    CssProperty.BoxShadow,
                    new CssPropertyMetadata(CssProperty.BoxShadow, "box-shadow", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/box-shadow")
                },
                {
                    CssProperty.BoxSizing,
                    new CssPropertyMetadata(CssProperty.BoxSizing, "box-sizing", "content-box",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/box-sizing")
                },
                {
                    CssProperty.BreakAfter,
                    new CssPropertyMetadata(CssProperty.BreakAfter, "break-after", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/break-after")
                },
                {
                    CssProperty.BreakBefore,
                    new CssPropertyMetadata(CssProperty.BreakBefore, "break-before", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/break-before")
                },
                {
                    CssProperty.BreakInside,
                    new CssPropertyMetadata(CssProperty.BreakInside, "break-inside", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/break-inside")
                },
                {
                    CssProperty.CaptionSide,
                    new CssPropertyMetadata(CssProperty.CaptionSide, "caption-side", "top",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/caption-side")
                },
                {
                    CssProperty.Clear,
                    new CssPropertyMetadata(CssProperty.Clear, "clear", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/clear")
                },
                {
                    CssProperty.Color,
                    new CssPropertyMetadata(CssProperty.Color, "color", "#000000",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/color")
                },
                {
                    CssProperty.ColumnCount,
                    new CssPropertyMetadata(CssProperty.ColumnCount, "column-count", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/column-count")
                },
                {
                    CssProperty.ColumnFill,
                    new CssPropertyMetadata(CssProperty.ColumnFill, "column-fill", "balance",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/column-fill")
                },
                {
                    CssProperty.ColumnGap,
                    new CssPropertyMetadata(CssProperty.ColumnGap, "column-gap", "normal",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/column-gap")
                },
                {
                    CssProperty.ColumnRuleColor,
                    new CssPropertyMetadata(CssProperty.ColumnRuleColor, "column-rule-color", "currentcolor",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/column-rule-color")
                },
                {
                    CssProperty.ColumnRuleStyle,
                    new CssPropertyMetadata(CssProperty.ColumnRuleStyle, "column-rule-style", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/column-rule-style")
                },
                {
                    CssProperty.ColumnRuleWidth,
                    new CssPropertyMetadata(CssProperty.ColumnRuleWidth, "column-rule-width", "medium",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/column-rule-width")
                },
                {
                    CssProperty.ColumnSpan,
                    new CssPropertyMetadata(CssProperty.ColumnSpan, "column-span", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/column-span")
                },
                {
                    CssProperty.ColumnWidth,
                    new CssPropertyMetadata(CssProperty.ColumnWidth, "column-width", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/column-width")
                },
                {
                    CssProperty.Content,
                    new CssPropertyMetadata(CssProperty.Content, "content", "normal",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/content")
                },
                {
                    CssProperty.CounterIncrement,
                    new CssPropertyMetadata(CssProperty.CounterIncrement, "counter-increment", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/counter-increment")
                },
                {
                    CssProperty.CounterReset,
                    new CssPropertyMetadata(CssProperty.CounterReset, "counter-reset", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/counter-reset")
                },
                {
                    CssProperty.Cursor,
                    new CssPropertyMetadata(CssProperty.Cursor, "cursor", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/cursor")
                },
                {
                    CssProperty.Direction,
                    new CssPropertyMetadata(CssProperty.Direction, "direction", "ltr",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/direction")
                },
                {
                    CssProperty.Display,
                    new CssPropertyMetadata(CssProperty.Display, "display", "inline",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/display")
                },
                {
                    CssProperty.EmptyCells,
                    new CssPropertyMetadata(CssProperty.EmptyCells, "empty-cells", "show",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/empty-cells")
                },
                {
                    CssProperty.Filter,
                    new CssPropertyMetadata(CssProperty.Filter, "filter", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/filter")
                },
                {
                    CssProperty.Flex,
                    new CssPropertyMetadata(CssProperty.Flex, "flex", "0 1 auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/flex")
                },
                {
                    CssProperty.FlexBasis,
                    new CssPropertyMetadata(CssProperty.FlexBasis, "flex-basis", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/flex-basis")
                },
                {
                    CssProperty.FlexDirection,
                    new CssPropertyMetadata(CssProperty.FlexDirection, "flex-direction", "row",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/flex-direction")
                },
                {
                    CssProperty.FlexGrow,
                    new CssPropertyMetadata(CssProperty.FlexGrow, "flex-grow", "0",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/flex-grow")
                },
                {
                    CssProperty.FlexShrink,
                    new CssPropertyMetadata(CssProperty.FlexShrink, "flex-shrink", "1",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/flex-shrink")
                },
                {
                    CssProperty.FlexWrap,
                    new CssPropertyMetadata(CssProperty.FlexWrap, "flex-wrap", "nowrap",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/flex-wrap")
                },
                {
                    CssProperty.Float,
                    new CssPropertyMetadata(CssProperty.Float, "float", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/float")
                },
                {
                    CssProperty.FontFamily,
                    new CssPropertyMetadata(CssProperty.FontFamily, "font-family", "system-ui",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/font-family")
                },
                {
                    CssProperty.FontSize,
                    new CssPropertyMetadata(CssProperty.FontSize, "font-size", "medium",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/font-size")
                },
                {
                    CssProperty.FontSizeAdjust,
                    new CssPropertyMetadata(CssProperty.FontSizeAdjust, "font-size-adjust", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/font-size-adjust")
                },
                {
                    CssProperty.FontStretch,
                    new CssPropertyMetadata(CssProperty.FontStretch, "font-stretch", "normal",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/font-stretch")
                },
                {
                    CssProperty.FontStyle,
                    new CssPropertyMetadata(CssProperty.FontStyle, "font-style", "normal",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/font-style")
                },
                {
                    CssProperty.FontVariant,
                    new CssPropertyMetadata(CssProperty.FontVariant, "font-variant", "normal",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/font-variant")
                },
                {
                    CssProperty.FontWeight,
                    new CssPropertyMetadata(CssProperty.FontWeight, "font-weight", "normal",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/font-weight")
                },
                {
                    CssProperty.Height,
                    new CssPropertyMetadata(CssProperty.Height, "height", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/height")
                },
                {
                    CssProperty.JustifyContent,
                    new CssPropertyMetadata(CssProperty.JustifyContent, "justify-content", "normal",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/justify-content")
                },
                {
                    CssProperty.Left,
                    new CssPropertyMetadata(CssProperty.Left, "left", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/left")
                },
                {
                    CssProperty.LetterSpacing,
                    new CssPropertyMetadata(CssProperty.LetterSpacing, "letter-spacing", "normal",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/letter-spacing")
                },
                {
                    CssProperty.LineHeight,
                    new CssPropertyMetadata(CssProperty.LineHeight, "line-height", "normal",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/line-height")
                },
                {
                    CssProperty.ListStyle,
                    new CssPropertyMetadata(CssProperty.ListStyle, "list-style", "disc",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/list-style")
                },
                {
                    CssProperty.ListStyleImage,
                    new CssPropertyMetadata(CssProperty.ListStyleImage, "list-style-image", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/list-style-image")
                },
                {
                    CssProperty.ListStylePosition,
                    new CssPropertyMetadata(CssProperty.ListStylePosition, "list-style-position", "outside",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/list-style-position")
                },
                {
                    CssProperty.ListStyleType,
                    new CssPropertyMetadata(CssProperty.ListStyleType, "list-style-type", "disc",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/list-style-type")
                },
                {
                    CssProperty.Margin,
                    new CssPropertyMetadata(CssProperty.Margin, "margin", "0",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/margin")
                },
                {
                    CssProperty.MarginBottom,
                    new CssPropertyMetadata(CssProperty.MarginBottom, "margin-bottom", "0",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/margin-bottom")
                },
                {
                    CssProperty.MarginLeft,
                    new CssPropertyMetadata(CssProperty.MarginLeft, "margin-left", "0",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/margin-left")
                },
                {
                    CssProperty.MarginRight,
                    new CssPropertyMetadata(CssProperty.MarginRight, "margin-right", "0",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/margin-right")
                },
                {
                    CssProperty.MarginTop,
                    new CssPropertyMetadata(CssProperty.MarginTop, "margin-top", "0",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/margin-top")
                },
                {
                    CssProperty.MaxHeight,
                    new CssPropertyMetadata(CssProperty.MaxHeight, "max-height", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/max-height")
                },
                {
                    CssProperty.MaxWidth,
                    new CssPropertyMetadata(CssProperty.MaxWidth, "max-width", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/max-width")
                },
                {
                    CssProperty.MinHeight,
                    new CssPropertyMetadata(CssProperty.MinHeight, "min-height", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/min-height")
                },
                {
                    CssProperty.MinWidth,
                    new CssPropertyMetadata(CssProperty.MinWidth, "min-width", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/min-width")
                },
                {
                    CssProperty.Opacity,
                    new CssPropertyMetadata(CssProperty.Opacity, "opacity", "1",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/opacity")
                },
                {
                    CssProperty.Order,
                    new CssPropertyMetadata(CssProperty.Order, "order", "0",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/order")
                },
                {
                    CssProperty.OutlineColor,
                    new CssPropertyMetadata(CssProperty.OutlineColor, "outline-color", "invert",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/outline-color")
                },
                {
                    CssProperty.OutlineOffset,
                    new CssPropertyMetadata(CssProperty.OutlineOffset, "outline-offset", "0",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/outline-offset")
                },
                {
                    CssProperty.OutlineStyle,
                    new CssPropertyMetadata(CssProperty.OutlineStyle, "outline-style", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/outline-style")
                },
                {
                    CssProperty.OutlineWidth,
                    new CssPropertyMetadata(CssProperty.OutlineWidth, "outline-width", "medium",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/outline-width")
                },
                {
                    CssProperty.Overflow,
                    new CssPropertyMetadata(CssProperty.Overflow, "overflow", "visible",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/overflow")
                },
                {
                    CssProperty.OverflowWrap,
                    new CssPropertyMetadata(CssProperty.OverflowWrap, "overflow-wrap", "normal",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/overflow-wrap")
                },
                {
                    CssProperty.OverflowX,
                    new CssPropertyMetadata(CssProperty.OverflowX, "overflow-x", "visible",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/overflow-x")
                },
                {
                    CssProperty.OverflowY,
                    new CssPropertyMetadata(CssProperty.OverflowY, "overflow-y", "visible",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/overflow-y")
                },
                {
                    CssProperty.Padding,
                    new CssPropertyMetadata(CssProperty.Padding, "padding", "0",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/padding")
                },
                {
                    CssProperty.PaddingBottom,
                    new CssPropertyMetadata(CssProperty.PaddingBottom, "padding-bottom", "0",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/padding-bottom")
                },
                {
                    CssProperty.PaddingLeft,
                    new CssPropertyMetadata(CssProperty.PaddingLeft, "padding-left", "0",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/padding-left")
                },
                {
                    CssProperty.PaddingRight,
                    new CssPropertyMetadata(CssProperty.PaddingRight, "padding-right", "0",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/padding-right")
                },
                {
                    CssProperty.PaddingTop,
                    new CssPropertyMetadata(CssProperty.PaddingTop, "padding-top", "0",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/padding-top")
                },
                {
                    CssProperty.PageBreakAfter,
                    new CssPropertyMetadata(CssProperty.PageBreakAfter, "page-break-after", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/page-break-after")
                },
                {
                    CssProperty.PageBreakBefore,
                    new CssPropertyMetadata(CssProperty.PageBreakBefore, "page-break-before", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/page-break-before")
                },
                {
                    CssProperty.PageBreakInside,
                    new CssPropertyMetadata(CssProperty.PageBreakInside, "page-break-inside", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/page-break-inside")
                },
                {
                    CssProperty.Perspective,
                    new CssPropertyMetadata(CssProperty.Perspective, "perspective", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/perspective")
                },
                {
                    CssProperty.PerspectiveOrigin,
                    new CssPropertyMetadata(CssProperty.PerspectiveOrigin, "perspective-origin", "50% 50%",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/perspective-origin")
                },
                {
                    CssProperty.Position,
                    new CssPropertyMetadata(CssProperty.Position, "position", "static",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/position")
                },
                {
                    CssProperty.Resize,
                    new CssPropertyMetadata(CssProperty.Resize, "resize", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/resize")
                },
                {
                    CssProperty.Right,
                    new CssPropertyMetadata(CssProperty.Right, "right", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/right")
                },
                {
                    CssProperty.Src,
                    new CssPropertyMetadata(CssProperty.Src, "src", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/src")
                },
                {
                    CssProperty.TableLayout,
                    new CssPropertyMetadata(CssProperty.TableLayout, "table-layout", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/table-layout")
                },
                {
                    CssProperty.TextAlign,
                    new CssPropertyMetadata(CssProperty.TextAlign, "text-align", "left",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/text-align")
                },
                {
                    CssProperty.TextAlignLast,
                    new CssPropertyMetadata(CssProperty.TextAlignLast, "text-align-last", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/text-align-last")
                },
                {
                    CssProperty.TextDecoration,
                    new CssPropertyMetadata(CssProperty.TextDecoration, "text-decoration", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/text-decoration")
                },
                {
                    CssProperty.TextDecorationColor,
                    new CssPropertyMetadata(CssProperty.TextDecorationColor, "text-decoration-color", "currentcolor",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/text-decoration-color")
                },
                {
                    CssProperty.TextDecorationLine,
                    new CssPropertyMetadata(CssProperty.TextDecorationLine, "text-decoration-line", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/text-decoration-line")
                },
                {
                    CssProperty.TextDecorationStyle,
                    new CssPropertyMetadata(CssProperty.TextDecorationStyle, "text-decoration-style", "solid",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/text-decoration-style")
                },
                {
                    CssProperty.TextEmphasisColor,
                    new CssPropertyMetadata(CssProperty.TextEmphasisColor, "text-emphasis-color", "currentcolor",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/text-emphasis-color")
                },
                {
                    CssProperty.TextEmphasisPosition,
                    new CssPropertyMetadata(CssProperty.TextEmphasisPosition, "text-emphasis-position", "over right",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/text-emphasis-position")
                },
                {
                    CssProperty.TextEmphasisStyle,
                    new CssPropertyMetadata(CssProperty.TextEmphasisStyle, "text-emphasis-style", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/text-emphasis-style")
                },
                {
                    CssProperty.TextIndent,
                    new CssPropertyMetadata(CssProperty.TextIndent, "text-indent", "0",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/text-indent")
                },
                {
                    CssProperty.TextJustify,
                    new CssPropertyMetadata(CssProperty.TextJustify, "text-justify", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/text-justify")
                },
                {
                    CssProperty.TextOverflow,
                    new CssPropertyMetadata(CssProperty.TextOverflow, "text-overflow", "clip",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/text-overflow")
                },
                {
                    CssProperty.TextShadow,
                    new CssPropertyMetadata(CssProperty.TextShadow, "text-shadow", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/text-shadow")
                },
                {
                    CssProperty.TextTransform,
                    new CssPropertyMetadata(CssProperty.TextTransform, "text-transform", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/text-transform")
                },
                {
                    CssProperty.TextUnderlinePosition,
                    new CssPropertyMetadata(CssProperty.TextUnderlinePosition, "text-underline-position", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/text-underline-position")
                },
                {
                    CssProperty.Top,
                    new CssPropertyMetadata(CssProperty.Top, "top", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/top")
                },
                {
                    CssProperty.Transform,
                    new CssPropertyMetadata(CssProperty.Transform, "transform", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/transform")
                },
                {
                    CssProperty.TransformOrigin,
                    new CssPropertyMetadata(CssProperty.TransformOrigin, "transform-origin", "50% 50% 0",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/transform-origin")
                },
                {
                    CssProperty.TransitionDelay,
                    new CssPropertyMetadata(CssProperty.TransitionDelay, "transition-delay", "0s",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/transition-delay")
                },
                {
                    CssProperty.TransitionDuration,
                    new CssPropertyMetadata(CssProperty.TransitionDuration, "transition-duration", "0s",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/transition-duration")
                },
                {
                    CssProperty.TransitionProperty,
                    new CssPropertyMetadata(CssProperty.TransitionProperty, "transition-property", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/transition-property")
                },
                {
                    CssProperty.TransitionTimingFunction,
                    new CssPropertyMetadata(CssProperty.TransitionTimingFunction, "transition-timing-function", "ease",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/transition-timing-function")
                },
                {
                    CssProperty.AnimationName,
                    new CssPropertyMetadata(CssProperty.AnimationName, "animation-name", "",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/animation-name")
                },
                {
                    CssProperty.AnimationDuration,
                    new CssPropertyMetadata(CssProperty.AnimationDuration, "animation-duration", "0s",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/animation-duration")
                },
                {
                    CssProperty.AnimationTimingFunction,
                    new CssPropertyMetadata(CssProperty.AnimationTimingFunction, "animation-timing-function", "ease",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/animation-timing-function")
                },
                {
                    CssProperty.AnimationDelay,
                    new CssPropertyMetadata(CssProperty.AnimationDelay, "animation-delay", "0s",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/animation-delay")
                },
                {
                    CssProperty.AnimationIterationCount,
                    new CssPropertyMetadata(CssProperty.AnimationIterationCount, "animation-iteration-count", "1",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/animation-iteration-count")
                },
                {
                    CssProperty.AnimationDirection,
                    new CssPropertyMetadata(CssProperty.AnimationDirection, "animation-direction", "normal",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/animation-direction")
                },
                {
                    CssProperty.AnimationFillMode,
                    new CssPropertyMetadata(CssProperty.AnimationFillMode, "animation-fill-mode", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/animation-fill-mode")
                },
                {
                    CssProperty.UnicodeBidi,
                    new CssPropertyMetadata(CssProperty.UnicodeBidi, "unicode-bidi", "normal",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/unicode-bidi")
                },
                {
                    CssProperty.UserSelect,
                    new CssPropertyMetadata(CssProperty.UserSelect, "user-select", "text",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/user-select")
                },
                {
                    CssProperty.VerticalAlign,
                    new CssPropertyMetadata(CssProperty.VerticalAlign, "vertical-align", "baseline",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/vertical-align")
                },
                {
                    CssProperty.Visibility,
                    new CssPropertyMetadata(CssProperty.Visibility, "visibility", "visible",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/visibility")
                },
                {
                    CssProperty.WhiteSpace,
                    new CssPropertyMetadata(CssProperty.WhiteSpace, "white-space", "normal",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/white-space")
                },
                {
                    CssProperty.Width,
                    new CssPropertyMetadata(CssProperty.Width, "width", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/width")
                },
                {
                    CssProperty.WordBreak,
                    new CssPropertyMetadata(CssProperty.WordBreak, "word-break", "normal",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/word-break")
                },
                {
                    CssProperty.WordSpacing,
                    new CssPropertyMetadata(CssProperty.WordSpacing, "word-spacing", "normal",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/word-spacing")
                },
                {
                    CssProperty.WritingMode,
                    new CssPropertyMetadata(CssProperty.WritingMode, "writing-mode", "horizontal-tb",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/writing-mode")
                },
                {
                    CssProperty.Zindex,
                    new CssPropertyMetadata(CssProperty.Zindex, "z-index", "auto",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/z-index")
                },
                {
                    CssProperty.ObjectFit,
                    new CssPropertyMetadata(CssProperty.ObjectFit, "object-fit", "fill",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/object-fit")
                },
                {
                    CssProperty.AnimationPlayState,
                    new CssPropertyMetadata(CssProperty.AnimationPlayState, "animation-play-state", "running",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/animation-play-state")
                },
                {
                    CssProperty.Stroke,
                    new CssPropertyMetadata(CssProperty.Stroke, "stroke", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/stroke")
                },
                {
                    CssProperty.StrokeDasharray,
                    new CssPropertyMetadata(CssProperty.StrokeDasharray, "stroke-dasharray", "none",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/stroke-dasharray")
                },
                {
                    CssProperty.StrokeDashoffset,
                    new CssPropertyMetadata(CssProperty.StrokeDashoffset, "stroke-dashoffset", "0px",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/stroke-dashoffset")
                },
                {
                    CssProperty.StrokeLinecap,
                    new CssPropertyMetadata(CssProperty.StrokeLinecap, "stroke-linecap", "butt",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/stroke-linecap")
                },
                {
                    CssProperty.StrokeWidth,
                    new CssPropertyMetadata(CssProperty.StrokeWidth, "stroke-width", "1",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/stroke-width")
                },
                {
                    CssProperty.Fill,
                    new CssPropertyMetadata(CssProperty.Fill, "fill", "#000000",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/fill")
                },
                {
                    CssProperty.BackfaceVisibility,
                    new CssPropertyMetadata(CssProperty.BackfaceVisibility, "backface-visibility", "visible",
                        "https://developer.mozilla.org/en-US/docs/Web/CSS/backface-visibility")
                }
            };
            // The second phase starts here and runs only after the assignment above, so
            // _properties already holds the full initializer set. Each call lists the enum key,
            // the CSS name, the initial-value text and the reference address in the same order as
            // the CssPropertyMetadata constructor, without the duplicated key. The "all" entry
            // stores an empty default text.
            AddPropertyMetadata(CssProperty.All, "all", "",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/all");
            // The "none" default for the animation shorthand is a literal. It is not assembled
            // from the animation longhands in the table, whose defaults are "0s", "ease", "1",
            // "normal", "none" and "running". A change to a longhand default does not flow into
            // this string.
            AddPropertyMetadata(CssProperty.Animation, "animation", "none",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/animation");
            // This default joins longhand defaults from the table into one space-separated string:
            // background-position "0% 0%", background-size "auto", background-repeat "repeat",
            // background-attachment "scroll", background-origin "padding-box" and background-clip
            // "border-box". Nothing links them in code, so a change to any of those entries must
            // be repeated here by hand.
            AddPropertyMetadata(CssProperty.Background, "background", "0% 0% auto repeat scroll padding-box border-box",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/background");
            // The three words follow width, style, color order and equal the table defaults for
            // border-width ("medium"), border-style ("none") and border-color ("currentcolor").
            // Like every default in this method, it is plain text that callers cannot parse back
            // into those entries automatically.
            AddPropertyMetadata(CssProperty.Border, "border", "medium none currentcolor",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/border");
            // The default matches, word for word, the border-bottom-width "medium",
            // border-bottom-style "none" and border-bottom-color "currentcolor" entries in the
            // initializer. The same pattern repeats for the other three sides below.
            AddPropertyMetadata(CssProperty.BorderBottom, "border-bottom", "medium none currentcolor",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/border-bottom");
            // Only "none" is stored for the border-image shorthand, which equals
            // border-image-source. The other border-image longhands in the table ("100%" slice,
            // "1" width, "0" outset, "stretch" repeat) are not included in this text.
            AddPropertyMetadata(CssProperty.BorderImage, "border-image", "none",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/border-image");
            // The default matches border-left-width "medium", border-left-style "none" and
            // border-left-color "currentcolor" from the table, in the same order as the border and
            // border-bottom shorthands.
            AddPropertyMetadata(CssProperty.BorderLeft, "border-left", "medium none currentcolor",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/border-left");
            // The default matches border-right-width, border-right-style and border-right-color in
            // the table. Keep it aligned with them if any of those three entries change.
            AddPropertyMetadata(CssProperty.BorderRight, "border-right", "medium none currentcolor",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/border-right");
            // The default matches the border-top-width, border-top-style and border-top-color
            // entries. This is the last of the four per-side border shorthands.
            AddPropertyMetadata(CssProperty.BorderTop, "border-top", "medium none currentcolor",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/border-top");
            // caret-color stores the keyword "auto", while the other colour entries for borders,
            // column rules, text decoration and text emphasis store "currentcolor". Code that
            // treats colour defaults alike must allow for both keywords.
            AddPropertyMetadata(CssProperty.CaretColor, "caret-color", "auto",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/caret-color");
            // The default equals column-rule-width "medium", column-rule-style "none" and
            // column-rule-color "currentcolor" from the table, in width, style, color order.
            AddPropertyMetadata(CssProperty.ColumnRule,
                "column-rule", "medium none currentcolor", "https://developer.mozilla.org/en-US/docs/Web/CSS/column-rule");
            // A single "auto" stands for the pair column-width "auto" and column-count "auto" from
            // the table. A caller splitting this text on spaces gets one token, not two.
            AddPropertyMetadata(CssProperty.Columns,
                "columns", "auto", "https://developer.mozilla.org/en-US/docs/Web/CSS/columns");
            // The default "row nowrap" is flex-direction "row" followed by flex-wrap "nowrap" from
            // the table. In the same way, the flex entry's "0 1 auto" lines up with flex-grow "0",
            // flex-shrink "1" and flex-basis "auto".
            AddPropertyMetadata(CssProperty.FlexFlow, "flex-flow",
                "row nowrap", "https://developer.mozilla.org/en-US/docs/Web/CSS/flex-flow");
            // The \" escapes put literal double-quote characters into the stored text, so the
            // value reads small-caps 16px/26.4px "Times New Roman" with the quotes kept around the
            // spaced family name. The slash separates size from line height, as in CSS font
            // shorthand syntax.
            AddPropertyMetadata(CssProperty.Font, "font", "small-caps 16px/26.4px \"Times New Roman\"",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/font");
            // The keyword "normal" is stored for font-feature-settings. It is the same keyword
            // several font-related entries use, so code comparing against "normal" matches all of
            // them.
            AddPropertyMetadata(CssProperty.FontFeatureSettings, "font-feature-settings", "normal",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/font-feature-settings");
            // "auto" is stored as the font-kerning default, the same keyword many layout entries
            // in the table use.
            AddPropertyMetadata(CssProperty.FontKerning, "font-kerning", "auto",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/font-kerning");
            // font-language-override stores "normal". It is one of a group of font properties
            // added here rather than in the initializer.
            AddPropertyMetadata(CssProperty.FontLanguageOverride, "font-language-override", "normal",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/font-language-override");
            // The default "weight style" holds two keywords in one string. Splitting on spaces
            // yields two tokens, "weight" and "style", unlike the single-keyword defaults around
            // it.
            AddPropertyMetadata(CssProperty.FontSynthesis, "font-synthesis", "weight style",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/font-synthesis");
            // font-variant-alternates stores "normal", matching the font-variant entry's "normal"
            // in the table. The next five font-variant-* calls keep that same value.
            AddPropertyMetadata(CssProperty.FontVariantAlternates, "font-variant-alternates", "normal",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/font-variant-alternates");
            // font-variant-caps also stores "normal", in line with font-variant in the
            // initializer.
            AddPropertyMetadata(CssProperty.FontVariantCaps, "font-variant-caps", "normal",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/font-variant-caps");
            // font-variant-east-asian defaults to "normal", like the other font-variant-* entries.
            AddPropertyMetadata(CssProperty.FontVariantEastAsian, "font-variant-east-asian", "normal",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/font-variant-east-asian");
            // font-variant-ligatures defaults to "normal", like the other font-variant-* entries.
            AddPropertyMetadata(CssProperty.FontVariantLigatures, "font-variant-ligatures", "normal",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/font-variant-ligatures");
            // font-variant-numeric defaults to "normal", like the other font-variant-* entries.
            AddPropertyMetadata(CssProperty.FontVariantNumeric, "font-variant-numeric", "normal",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/font-variant-numeric");
            // font-variant-position defaults to "normal". It is the last of the font-variant-*
            // group.
            AddPropertyMetadata(CssProperty.FontVariantPosition, "font-variant-position", "normal",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/font-variant-position");
            // The grid shorthand stores "none", the same text as the grid-template shorthand and
            // its three longhands further down.
            AddPropertyMetadata(CssProperty.Grid, "grid", "none",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/grid");
            // grid-area stores an empty default text, unlike grid-row and grid-column, which store
            // "auto". Callers reading the default must handle an empty string here.
            AddPropertyMetadata(CssProperty.GridArea, "grid-area", "",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/grid-area");
            // grid-auto-columns defaults to "auto". It is paired with grid-auto-rows two calls
            // below.
            AddPropertyMetadata(CssProperty.GridAutoColumns,
                "grid-auto-columns", "auto", "https://developer.mozilla.org/en-US/docs/Web/CSS/grid-auto-columns");
            // grid-auto-flow defaults to "row", the same keyword as the flex-direction default in
            // the table.
            AddPropertyMetadata(CssProperty.GridAutoFlow, "grid-auto-flow", "row",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/grid-auto-flow");
            // grid-auto-rows defaults to "auto", matching grid-auto-columns.
            AddPropertyMetadata(CssProperty.GridAutoRows,
                "grid-auto-rows", "auto", "https://developer.mozilla.org/en-US/docs/Web/CSS/grid-auto-rows");
            // grid-column stores "auto", and its start and end longhands in the next two calls
            // also store "auto", so one word covers both halves.
            AddPropertyMetadata(CssProperty.GridColumn, "grid-column", "auto",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/grid-column");
            // grid-column-end defaults to "auto".
            AddPropertyMetadata(CssProperty.GridColumnEnd, "grid-column-end",
                "auto", "https://developer.mozilla.org/en-US/docs/Web/CSS/grid-column-end");
            // grid-column-start defaults to "auto". The column start and end entries are added end
            // first, which has no effect on hashed lookup.
            AddPropertyMetadata(CssProperty.GridColumnStart, "grid-column-start",
                "auto", "https://developer.mozilla.org/en-US/docs/Web/CSS/grid-column-start");
            // grid-row stores "auto", mirroring grid-column, and its start and end longhands also
            // store "auto".
            AddPropertyMetadata(CssProperty.GridRow, "grid-row", "auto",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/grid-row");
            // grid-row-end defaults to "auto".
            AddPropertyMetadata(CssProperty.GridRowEnd, "grid-row-end",
                "auto", "https://developer.mozilla.org/en-US/docs/Web/CSS/grid-row-end");
            // row-gap sits between the grid-row calls, but its position has no effect on lookup by
            // key. Its default "normal" equals the column-gap entry in the table.
            AddPropertyMetadata(CssProperty.RowGap, "row-gap", "normal",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/row-gap");
            // grid-row-start defaults to "auto", completing the row start/end pair split by the
            // row-gap call.
            AddPropertyMetadata(CssProperty.GridRowStart, "grid-row-start", "auto",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/grid-row-start");
            // grid-template stores "none", as do grid-template-areas, grid-template-columns and
            // grid-template-rows in the three calls that follow.
            AddPropertyMetadata(CssProperty.GridTemplate, "grid-template", "none",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/grid-template");
            // grid-template-areas defaults to "none".
            AddPropertyMetadata(CssProperty.GridTemplateAreas,
                "grid-template-areas", "none", "https://developer.mozilla.org/en-US/docs/Web/CSS/grid-template-areas");
            // grid-template-columns defaults to "none".
            AddPropertyMetadata(CssProperty.GridTemplateColumns,
                "grid-template-columns", "none", "https://developer.mozilla.org/en-US/docs/Web/CSS/grid-template-columns");
            // grid-template-rows defaults to "none". It ends the grid-template group.
            AddPropertyMetadata(CssProperty.GridTemplateRows,
                "grid-template-rows", "none", "https://developer.mozilla.org/en-US/docs/Web/CSS/grid-template-rows");
            // hyphens stores the keyword "manual", a value no other entry in this method uses.
            AddPropertyMetadata(CssProperty.Hyphens, "hyphens", "manual",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/hyphens");
            // image-rendering defaults to "auto".
            AddPropertyMetadata(CssProperty.ImageRendering, "image-rendering", "auto",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/image-rendering");
            // isolation defaults to "auto". It is used with the blend-mode entries in CSS.
            AddPropertyMetadata(CssProperty.Isolation, "isolation", "auto",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/isolation");
            // line-break defaults to "auto".
            AddPropertyMetadata(CssProperty.LineBreak, "line-break", "auto",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/line-break");
            // mix-blend-mode stores "normal", the same text as background-blend-mode in the table.
            AddPropertyMetadata(CssProperty.MixBlendMode, "mix-blend-mode",
                "normal", "https://developer.mozilla.org/en-US/docs/Web/CSS/mix-blend-mode");
            // object-position stores "50% 50%", two space-separated percentages in the same form
            // as perspective-origin. It complements the object-fit entry, "fill", in the table.
            AddPropertyMetadata(CssProperty.ObjectPosition, "object-position",
                "50% 50%", "https://developer.mozilla.org/en-US/docs/Web/CSS/object-position");
            // orphans stores the number as the text "2", so callers that need a number must parse
            // it.
            AddPropertyMetadata(CssProperty.Orphans, "orphans", "2",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/orphans");
            // The default's first two words equal outline-width "medium" and outline-style "none"
            // from the table. The string is a literal and is not built from those entries.
            AddPropertyMetadata(CssProperty.Outline, "outline", "medium none currentcolor",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/outline");
            // pointer-events defaults to "auto".
            AddPropertyMetadata(CssProperty.PointerEvents, "pointer-events", "auto",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/pointer-events");
            AddPropertyMetadata(CssProperty.Quotes, "quotes", "\u201C \u201D \u2018 \u2019",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/quotes");
            // scroll-behavior defaults to "auto".
            AddPropertyMetadata(CssProperty.ScrollBehavior, "scroll-behavior", "auto",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/scroll-behavior");
            // tab-size stores the text "8". Like orphans and widows, it is numeric text that
            // callers must parse before doing arithmetic.
            AddPropertyMetadata(CssProperty.TabSize, "tab-size", "8",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/tab-size");
            // text-combine-upright defaults to "none".
            AddPropertyMetadata(CssProperty.TextCombineUpright, "text-combine-upright", "none",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/text-combine-upright");
            // text-orientation stores "mixed", a keyword no other entry here uses.
            AddPropertyMetadata(CssProperty.TextOrientation, "text-orientation", "mixed",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/text-orientation");
            // transform-style stores "flat". It sits alongside transform "none" and
            // transform-origin "50% 50% 0" from the table.
            AddPropertyMetadata(CssProperty.TransformStyle, "transform-style", "flat",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/transform-style");
            // The time and timing parts of "all 0s ease 0s" equal transition-duration "0s",
            // transition-timing-function "ease" and transition-delay "0s" in the table, in that
            // order after the leading "all".
            AddPropertyMetadata(CssProperty.Transition, "transition", "all 0s ease 0s",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/transition");
            // widows stores "2" as text, the same value as orphans above.
            AddPropertyMetadata(CssProperty.Widows, "widows", "2",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/widows");
            // justify-items stores "normal", the same keyword as justify-content and align-items
            // in the table.
            AddPropertyMetadata(CssProperty.JustifyItems, "justify-items", "normal",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/justify-items");
            // text-rendering defaults to "auto".
            AddPropertyMetadata(CssProperty.TextRendering, "text-rendering", "auto",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/text-rendering");
            // background-position-x stores an empty default text, while background-position in the
            // table holds "0% 0%". No part of that value is copied here.
            AddPropertyMetadata(CssProperty.BackgroundPositionX, "background-position-x", "",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/background-position-x");
            // background-position-y also stores an empty default text, matching the x entry just
            // above.
            AddPropertyMetadata(CssProperty.BackgroundPositionY, "background-position-y", "",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/background-position-y");
            // text-emphasis stores an empty default text, unlike its longhands in the table:
            // text-emphasis-style "none", text-emphasis-color "currentcolor" and
            // text-emphasis-position "over right".
            AddPropertyMetadata(CssProperty.TextEmphasis, "text-emphasis", "",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/text-emphasis");
            // rotate defaults to "none", like translate below and transform in the table.
            AddPropertyMetadata(CssProperty.Rotate, "rotate", "none",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/rotate");
            // scale stores the text "1", the same form as the opacity and flex-shrink defaults.
            AddPropertyMetadata(CssProperty.Scale, "scale", "1",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/scale");
            // translate defaults to "none".
            AddPropertyMetadata(CssProperty.Translate, "translate", "none",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/translate");
            // backdrop-filter defaults to "none", the same text as the filter entry in the table.
            AddPropertyMetadata(CssProperty.BackdropFilter, "backdrop-filter", "none",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/backdrop-filter");
            // font-variation-settings stores "normal", like font-feature-settings above.
            AddPropertyMetadata(CssProperty.FontVariationSettings, "font-variation-settings", "normal",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/font-variation-settings");
            // touch-action defaults to "auto".
            AddPropertyMetadata(CssProperty.TouchAction, "touch-action", "auto",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/touch-action");
            // This is the last entry; the method returns after it. gap stores an empty default
            // text, while row-gap above and column-gap in the table both store "normal".
            AddPropertyMetadata(CssProperty.Gap, "gap", "",
                "https://developer.mozilla.org/en-US/docs/Web/CSS/gap");
        }

        #endregion Static Methods
    }
}
