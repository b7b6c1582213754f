/*
 * Hands out unique identifiers for generated form elements and script variables, remembering each
 * request so that asking again with the same bucket, prefix and name returns the same identifier.
 * A new identifier starts as prefix plus name and gets a growing number appended until it is
 * neither already issued nor a reserved keyword of the build context.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Velvizo.ModelerEngine.Designers.Main;

namespace Velvizo.ModelerEngine.Designers.DataEntry
{
    public sealed class IdentifierNamer
    {
        private readonly IObjectBuildContext _context;
        /// <summary>
        /// Maps the bucket|prefix|name key to its issued identifier, while _assigned holds every
        /// issued identifier for collision checks.
        /// </summary>
        private readonly Dictionary<string, string> _map;
        private readonly HashSet<string> _assigned;
        
        public IdentifierNamer(IObjectBuildContext context)
        {
            _map = new Dictionary<string, string>();
            _assigned = new HashSet<string>();
            _context = context;
        }

        public string GetStandardCursor()
        {
            return GetIdentifier(DataEntryEngine.FIELD, "", "cursor");
        }

        public string GetStandardResult()
        {
            return GetIdentifier(DataEntryEngine.FIELD, "", "result");
        }

        public string GetIdentifier(
            string bucket, string prefix, string name)
        {
            string key = BuildKey(bucket, prefix, name);
            string requested = prefix + name;
            
            if (!_map.TryGetValue(key, out string assigned))
            {
                assigned = GetNextId(requested);
                RegisterMapping(key, assigned);
            }
            
            return assigned;
        }

        private static string BuildKey(string bucket, string prefix, string name)
        {
            return bucket + "|" + prefix + "|" + name;
        }

        public bool Contains(string bucket, string prefix, string name)
        {
            string key = BuildKey(bucket, prefix, name);
            return _map.ContainsKey(key);
        }

        /// <summary>
        /// If requested is x and x is taken, tries x1, then x2, and so on, returning the first free
        /// candidate.
        /// </summary>
        private string GetNextId(string requested)
        {
            int suffix = 0;
            string candidate = requested;

            while (!IsValidCandidate(candidate))
            {
                suffix += 1;
                candidate = requested + suffix.ToString(CultureInfo.InvariantCulture);
            }

            return candidate;
        }

        private bool IsValidCandidate(string candidate)
        {
            return !_assigned.Contains(candidate) &&
                   !_context.IsReservedKeyword(candidate);
        }

        /// <summary>
        /// Both collections are updated together, so a later request with the same key gets this
        /// identifier back and no other request can receive it.
        /// </summary>
        private void RegisterMapping(string key, string assigned)
        {
            _map.Add(key, assigned);
            _assigned.Add(assigned);
        }
    }
}
