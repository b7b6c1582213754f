/*
 * Groups a library's name with its function calls and its events, each keyed by string.
 */
using System.Collections.Generic;

namespace Velvizo.ModelerEngine.Code
{
    internal sealed class LibraryMetadata
    {
        public string Name { get; set; }
        public Dictionary<string, FunctionCallMetadata> Calls { get; set; }
        public Dictionary<string, FunctionCallMetadata> Events { get; set; }
    }
}
