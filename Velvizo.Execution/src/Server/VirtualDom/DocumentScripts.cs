/*
 * Keeps an ordered list of script entries for a document, with each address appearing once. The
 * list supplies Scripts in first-inclusion order, and the dictionary finds an existing entry by
 * address. Both hold the same Entry objects, so an Option update made through the map shows in the
 * list.
 */
using System;
using System.Collections.Generic;

namespace Velvizo.Execution.Server.VirtualDom
{
    [Serializable]
    public sealed class DocumentScripts
    {
        private readonly List<Entry> _list;
        private readonly Dictionary<string, Entry> _map;

        /// <summary>
        /// Including an address again only replaces its option and keeps its original position.
        /// Address must not be null, since it is used as a dictionary key.
        /// </summary>
        public void IncludeAddress(string address, string option)
        {
            if(_map.TryGetValue(address, out Entry entry))
            {
                entry.Option = option;
            }
            else
            {
                entry = new Entry() { Address = address, Option = option };
                _map.Add(address, entry);
                _list.Add(entry);
            }
        }

        public IEnumerable<Entry> Scripts
        {
            get{ return _list;}
        }

        public DocumentScripts()
        {
            _list = new List<Entry>();
            _map = new Dictionary<string, Entry>();
        }

        [Serializable]
        public sealed class Entry
        {
            public string Address { get; set; }
            public string Option { get; set; }
        }
    }
}
