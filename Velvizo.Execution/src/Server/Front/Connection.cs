/*
 * Holds per-session state for one client: the virtual documents it has open, keyed by generated
 * ids, plus named Cell values it has stored. Registering a document, fetching one or sending a
 * keep-alive refreshes the session's UtcTimeStamp. Each document also keeps its own timestamp,
 * which CleanupExpiredDocuments compares against a cutoff to drop stale documents. Documents live
 * in a concurrent dictionary, while stored values use a plain dictionary guarded by a private
 * lock. Dispose disposes and clears every page bucket.
 */
namespace Velvizo.Execution.Server.Front
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Runtime.CompilerServices;

    using Velvizo.Execution.Server.VirtualDom;
    using Velvizo.Extensibility.Operation;

    public sealed class Connection : IDisposable
    {
        private readonly ConcurrentDictionary<string, PageBucket> _pages;
        /// <summary>
        /// Named values for the session; every access goes through _mylock because Dictionary is
        /// not thread-safe.
        /// </summary>
        private readonly Dictionary<string, Cell> _stored;

        private readonly object _mylock;

        public DateTime UtcTimeStamp { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)]  private set; }

        private readonly string _sessionId;

        public string Id{
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _sessionId; }
        }

        private readonly string _ipAddress;

        public string IpAddress
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _ipAddress; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Connection(string sessionId, string ipAddress)
        {
            _pages = new ConcurrentDictionary<string, PageBucket>();
            _stored = new Dictionary<string, Cell>();
            _mylock = new object();
            _sessionId = sessionId;
            _ipAddress = ipAddress;
            UpdateTimeStamp();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PageBucket RegisterVirtualDocument(VirtualDocument document)
        {
            // Both the session and the new document are stamped, so a fresh document is not
            // already expired at the next cleanup.
            UpdateTimeStamp();
            document.UpdateTimeStamp();
            // Ids come from Connections.GenerateId rather than a per-connection counter, and the
            // id is written onto the document before the bucket is stored.
            string virtualId = GetNextDocumentId();
            document.Id = virtualId;
            PageBucket docInfo = new PageBucket(document);
            _pages.TryAdd(virtualId, docInfo);
            return docInfo;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateTimeStamp()
        {
            UtcTimeStamp = DateTime.UtcNow;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetNextDocumentId()
        {
            return Connections.GenerateId();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void DiscardNotification(string virtualId)
        {
            PageBucket bucket;
            if (_pages.TryGetValue(virtualId, out bucket))
            {
                VirtualDocument document = bucket.Document;
                // if this document can store parameters in a stub, this should do that
                if (DocumentHasNavigationInProgress(document))
                {
                    // A document with pending parameters is swapped for the stub returned by
                    // GetStubParameters, keeping its id slot in _pages instead of freeing it.
                    VirtualDocument doc = document.GetStubParameters();
                    bucket.ReplaceDocument(doc);
                }
                else
                {
                    // Without pending parameters the entry is removed outright; an unknown id is
                    // ignored.
                    DiscardDocument(virtualId);           
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DiscardDocument(string virtualId)
        {
            PageBucket _;
            _pages.TryRemove(virtualId, out _);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool DocumentHasNavigationInProgress(VirtualDocument document)
        {
            // Any entry in the parameter bag counts as navigation in progress: a count of 1 keeps
            // a stub, a count of 0 discards the document.
            return document.ParameterBagCount > 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal int GetActiveDocumentCount()
        {
            return _pages.Count;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetDocument(string virtualId, out PageBucket bucket)
        {
            UpdateTimeStamp();
            return _pages.TryGetValue(virtualId, out bucket);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetCurrentDocumentId(NameValueCollection requestQueryString, out string virtualId)
        {
            // Only position matters: the first query-string value is taken whatever its key, so
            // ?v=abc&x=1 yields "abc"; an empty query gives "" and false.
            if (requestQueryString.Count > 0)
            {
                virtualId = requestQueryString.Get(0);
                return true;
            }
            virtualId = "";
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void KeepAliveRequest(string virtualId)
        {
            UpdateTimeStamp(); // session keep alive
            PageBucket document;
            if (_pages.TryGetValue(virtualId, out document)) //Document keep alive
            {
                document.Document.UpdateTimeStamp();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void CleanupExpiredDocuments(DateTime utcMin)
        {
            // Each document's own timestamp, not the session's, is compared with the cutoff;
            // ConcurrentDictionary permits removing entries while enumerating it.
            foreach (var item in _pages)
            {
                if (item.Value.Document.UtcTimeStamp < utcMin)
                {
                    PageBucket _;
                    _pages.TryRemove(item.Key, out _);
                    // Removed buckets are disposed here, unlike in DiscardDocument, which only
                    // drops the entry.
                    _.Dispose();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Cell Retrieve(string name)
        {
            lock (_mylock)
            {
                Cell value;
                if(_stored.TryGetValue(name, out value))
                {
                    return value;
                }
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Store(string name, Cell value)
        {
            lock (_mylock)
            {
                // Removing and then adding overwrites an existing name instead of throwing on a
                // duplicate key.
                _stored.Remove(name);
                _stored.Add(name, value);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            foreach (PageBucket page in _pages.Values)
            {
                page.Dispose();
            }
            _pages.Clear();
        }
    }
}
