/*
 * Pairs a library function's autocomplete kind with its tooltip data.
 */
namespace Velvizo.ModelerEngine.Code
{
    internal sealed class FunctionCallMetadata
    {
        public AutocompleteEntryType EntryType { get; set; }

        public FunctionCallTooltip Tooltip { get; set; }
    }
}
