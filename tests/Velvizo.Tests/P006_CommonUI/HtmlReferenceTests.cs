/*
 * Checks the HtmlReference lookups: tag names to element types, the attributes and text properties
 * each element type has, flag attributes, and CSS property names to enum values and back. An
 * instance is created before the static lookups are queried, and it also supplies
 * GetCssNormalizedName. Each lookup is tried once with a known name and once with an unknown one.
 */
using Velvizo.CommonUI.Reference;
using Xunit;

namespace Velvizo.Tests.P006_CommonUI
{
    public class HtmlReferenceTests
    {
        [Fact]
        public void LoadsAndAnswersItsLookups()
        {
            var reference = new HtmlReference();
            // The tag name is given in upper case here.
            Assert.True(HtmlReference.GetTagElementType("SELECT", out HtmlElementType type));
            Assert.Equal(HtmlElementType.Select, type);
            Assert.False(HtmlReference.GetTagElementType("NOSUCHTAG", out _));

            Assert.True(HtmlReference.ElementContainsAttribute(HtmlElementType.Anchor, "href"));
            Assert.True(HtmlReference.ElementContainsAttribute(HtmlElementType.Td, "title"));
            Assert.False(HtmlReference.ElementContainsAttribute(HtmlElementType.Div, "href"));
            Assert.True(HtmlReference.ElementHasTextProperty(HtmlElementType.Span, "text"));
            // Span has a text property and Input does not, so the answer depends on the element
            // type.
            Assert.False(HtmlReference.ElementHasTextProperty(HtmlElementType.Input, "text"));

            Assert.True(HtmlReference.IsFlagAttribute("checked"));
            Assert.False(HtmlReference.IsFlagAttribute("value"));

            Assert.True(HtmlReference.TryGetCssProperty("background-color", out CssProperty property));
            Assert.Equal(CssProperty.BackgroundColor, property);
            Assert.False(HtmlReference.TryGetCssProperty("no-such-property", out _));
            Assert.Equal("width", reference.GetCssNormalizedName("width"));
            // HrefLanguage's code is the attribute spelling hreflang.
            Assert.Equal("hreflang", CssProperty.HrefLanguage.GetCssCode());
        }
    }
}
