/*
 * Holds one autocomplete suggestion: the text to insert and its kind, both settable after
 * construction.
 */
namespace Velvizo.ModelerEngine.Code
{
    public sealed class AutocompleteEntry
    {
        public AutocompleteEntry(string text, AutocompleteEntryType type)
        {
            Text = text;
            EntryType = type;
        }

        public string Text { get; set; }

        public AutocompleteEntryType EntryType { get; set; }

        /// <summary>
        /// Falls back to the type name when Text is null or empty.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Text))
                return Text;
            return base.ToString();
        }
    }
}
