using System;

using ServicesCode = Velvizo.Execution.Services;
using VirtualDOM = Velvizo.Execution.Server.VirtualDom;
using System.Threading.Tasks;

namespace Velvizo.Execution.Server.Front
{
    /// <summary>
    /// A class used to contain all the information about a page.
    /// </summary>
    public sealed class PageBucket : IDisposable
    {
        private readonly ServicesCode.AccessController _access;
        private bool _disposed;

        /// <summary>
        /// Gets the document for this page.
        /// </summary>
        public VirtualDOM.VirtualDocument Document {
            get;
            private set;
        }

        /// <summary>
        /// This class contains all data about a page to be served.
        /// </summary>
        public PageBucket(VirtualDOM.VirtualDocument document)
        {
            this.Document = document;
            // Each page gets its own access controller, so grants for one page never serialize
            // access to another.
            _access = new ServicesCode.AccessController();
        }

        /// <summary>
        /// Grants access to this page.
        /// </summary>
        public async Task<ServicesCode.AccessGrant> GetAccess()
        {
            // Callers should dispose the returned grant when done, since the controller hands out
            // access one grant at a time.
            return await _access.GetAccess();
        }

        #region IDisposable Support

        public void Dispose()
        {
            // Repeated calls are harmless; the controller is disposed only once.
            if (!_disposed)
            {
                _disposed = true;
                _access.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// Replaces the core document.
        /// </summary>
        public void ReplaceDocument(VirtualDOM.VirtualDocument document)
        {
            // Only the document reference is swapped; the access controller is kept, so holders of
            // a grant keep their access across the replacement.
            this.Document = document;
        }
    }
}
