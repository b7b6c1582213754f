/*
 * Answers standard-library questions about a code descriptor: whether it names a library call,
 * which names to offer for autocomplete, and which signature to show in a tooltip. Metadata is
 * held in one static field shared by every instance and loaded on first use, so each entry point
 * first calls LoadLibrariesIfNeeded. Libraries are keyed by module name, with calls that have no
 * module kept under the empty key. Each library maps full dotted call names to their metadata.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.IO;using System.Linq;
using System.Text;using System.Collections;
using System.Collections.Generic;
using Velvizo.Execution.Compiling.Deployment.Common;

namespace Velvizo.ModelerEngine.Code
{
    internal sealed class StandardLibraryBuilder
    {
        readonly Descriptor _descriptor;
        /// <summary>
        /// Stays null until the first call to LoadLibrariesIfNeeded, after which every later query
        /// reuses the same metadata.
        /// </summary>
        static StandardLibraryMetadata _meta;
        // --------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public StandardLibraryBuilder(Descriptor descriptor)
        {
            _descriptor = descriptor;
        }
        // --------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsStandardLibraryCall(Descriptor descriptor)
        {
            LoadLibrariesIfNeeded();
            // standard library cannot belong to external packages
            if (!String.IsNullOrEmpty(descriptor.PackageName))
                return false;
            // With no module name, the tail is looked up as a call in the empty-key library. With
            // a module name, only the module is checked and the tail is ignored.
            if (String.IsNullOrEmpty(descriptor.ModuleName))
            {
                LibraryMetadata meta;
                if (_meta.Libraries.TryGetValue(String.Empty, out meta))
                    return meta.Calls.ContainsKey(descriptor.Tail);
                return false;
            }
            return IsStandardLibraryObject(descriptor.ModuleName);
        }
        // --------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool IsStandardLibraryObject(string moduleName)
        {
            LoadLibrariesIfNeeded();
            return _meta.Libraries.ContainsKey(moduleName);
        }
        // --------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void LoadLibrariesIfNeeded()
        {
            if (_meta == null)
                LoadLibraries();
        }
        // --------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void LoadLibraries()
        {
            _meta = StandardLibraryMetadata.GetInstance();
        }
        // --------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Build(List<AutocompleteEntry> list)
        {
            LoadLibrariesIfNeeded();
            // Holds the tail up to and including its last dot, e.g. "Math.Ro" gives "Math." and
            // "Round" gives "".
            string matchSegment = GetMatchingSegmentLength(_descriptor.Tail);
            HashSet<string> set = new HashSet<string>();
            LibraryMetadata meta;
            // A null module name maps to the empty key, as in IsStandardLibraryCall.
            if (_meta.Libraries.TryGetValue(_descriptor.ModuleName ?? String.Empty, out meta))
                foreach (KeyValuePair<string, FunctionCallMetadata> pair in meta.Calls)
                {
                    string fromSegment;
                    // The set keeps each shown segment to one entry. With match "", calls
                    // "Io.Read" and "Io.Write" both yield "Io", so only one entry is added, typed
                    // by the first call met.
                    if (EntryMatches(matchSegment, pair.Key, out fromSegment)
                        && !set.Contains(fromSegment))
                    {
                        set.Add(fromSegment);
                        list.Add(new AutocompleteEntry(fromSegment, pair.Value.EntryType));
                    }
                }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetMatchingSegmentLength(string tail)
        {
            if (String.IsNullOrEmpty(tail))
                return String.Empty;
            // A tail with no dot, or a null or empty tail, matches from the start of every call
            // name.
            int length = tail.LastIndexOf('.');
            if (length == -1)
                return String.Empty;
            
            // Keeping the trailing dot lets EntryMatches strip it along with the prefix.
            return tail.Substring(0, length + 1);
        }
        // --------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool EntryMatches(string match, string fullEntry, out string segmentToShow)
        {
            // An empty match accepts every entry.
            if(fullEntry.StartsWith(match))
            {
                int i = match.Length;
                segmentToShow = fullEntry.Substring(i);
                // For match "Io." and entry "Io.File.Read", the remainder "File.Read" has its dot
                // at 4, so "File" is shown. A dot at index 0 leaves the remainder whole.
                int k = segmentToShow.IndexOf('.');
                if(k >= 1)
                    segmentToShow = segmentToShow.Substring(0, k);
                return true;
            }
            segmentToShow = null;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool LoadTooltip(FunctionCallTooltip tip)
        {
            LoadLibrariesIfNeeded();
            string library = _descriptor.ModuleName ?? "";
            string routine = _descriptor.Tail;
            LibraryMetadata meta;
            // The tooltip needs the whole tail to equal a call name exactly, unlike Build's prefix
            // matching. On success only IsPublic and Signature are copied into the caller's
            // object.
            if(_meta.Libraries.TryGetValue(library, out meta))
            {
                FunctionCallMetadata fmeta;
                if (meta.Calls.TryGetValue(routine, out fmeta))
                {
                    FunctionCallTooltip tooltip = fmeta.Tooltip;
                    tip.IsPublic = tooltip.IsPublic;
                    tip.Signature = tooltip.Signature;
                    return true;
                }
            }
            return false;
        }
    }
}
