namespace Velvizo.Extensibility.HtmlElements
{
    /// <summary>
    /// Attribute names as the virtual DOM stores them.
    /// </summary>
    public static class HtmlAttributes
    {
        public const string Value = "value";
        public const string Selected = "selected";
    }
}
