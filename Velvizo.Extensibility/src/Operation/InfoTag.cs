namespace Velvizo.Extensibility.Operation
{
    /// <summary>
    /// Tag names that compiled code writes into new elements.
    /// </summary>
    public static class InfoTag
    {
        public const string Select = "select";
    }
}
