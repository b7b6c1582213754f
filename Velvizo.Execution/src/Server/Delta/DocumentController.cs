/*
 * Tracks one connection's page. Apply works under a lock on the selected child document of the
 * page's root: it applies each delta there and queues the delta's client form until
 * FlushChangesSequence serialises and clears the queue. SetCurrentChild chooses the document that
 * Apply, the variable accessors and StyleLoaded use. Child documents are registered on the root
 * with sequential ids. Session storage and the session id go through the connection, and
 * StartEditing awaits access to the page.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Velvizo.Execution.Server.Delta;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Execution.Server.Front;
using Velvizo.Extensibility.Operation;
using Velvizo.Extensibility.Interfaces;
using Velvizo.Execution.Services;
#endregion

namespace Velvizo.Execution.Server.Delta
{

	public sealed class DocumentController
	{
		private readonly Connection _connection;
		private readonly object _lock;
		private readonly Queue<IDelta> _changes;
		private readonly PageBucket _page;
		/// <summary>
		/// Starts as the root document itself, not GetChildDocument(0), and changes only in
		/// SetCurrentChild.
		/// </summary>
		private VirtualDocument _currentDocument;

		public Velvizo.Execution.Server.Front.PageBucket Page { get { return _page; } }

		public VirtualDocument RootDocument { get { return Page.Document; } }

		public int CurrentChild{ get; private set; }

		public DocumentController(Connection connection,PageBucket bucket)
		{
			_lock = new object();
			_changes = new Queue<IDelta>();
			_connection = connection;
			_page = bucket;
			CurrentChild = 0;
			_currentDocument = RootDocument;
		}

		public VirtualDocument Document { get { return RootDocument.GetChildDocument(CurrentChild); } }

		public void SetCurrentChild(int childIndex)
		{
			CurrentChild = childIndex;
			_currentDocument = Document;
		}

		public void Apply(IDelta delta)
		{
			lock(_lock)
			{
				// Stamps the current child index on the target before the delta is applied and
				// queued, so the target records its child document.
				delta.Target.Prefix = CurrentChild;
				delta.Apply(_currentDocument);
				_changes.Enqueue(delta.GetClientVersion());
			}

		}

		public string FlushChangesSequence(DeltaFlushType type)
		{
			DeltaResponse response;
			lock(_lock)
			{
				// Building the response and clearing the queue both run under the lock, so no
				// Apply can enqueue between them; ToJSON runs after the lock is released.
				response = new DeltaResponse(_changes, type);
				_changes.Clear();
			}

			return response.ToJSON();
		}

		public static string GetRedirect(string address)
		{
			RedirectResponse response = new RedirectResponse(address);
			return response.ToJSON();
		}

		public void SetVariable(int row, Cell value)
		{
			_currentDocument.Variables.SetVariable(row, value);
		}

		public Cell GetVariable(int row)
		{
			return _currentDocument.Variables.GetVariable(row);
		}

		public ITreeArray GetArray(int row)
		{
			return _currentDocument.Variables.GetArray(row);
		}

		public void SetArray(int row, ITreeArray tree)
		{
			_currentDocument.Variables.SetArray(row, tree);
		}

		public ParameterBag CreateParameterBag	(long targetId)
		{
			return RootDocument.CreateParameterBag(targetId);
		}

		public int RegisterChildDocument(VirtualDocument document)
		{
			lock(_lock)
			{
				// The id is the count plus one, so with 2 children the new one gets 3; the lock
				// stops two registrations from taking the same id.
				int id = RootDocument.ChildDocumentCount + 1;
				RootDocument.AddChildDocument(id, document);
				return id;
			}
		}

		public bool TryGetChildDocument(int id, out VirtualDocument document)
		{
			return RootDocument.TryGetChildDocument(id, out document);
		}

		public void DiscardDocumentTree(int parentId)
		{
			RootDocument.DiscardDocumentTree(parentId);
		}

		public string GetSessionId()
		{
			return _connection.Id;
		}

		public void Store(string name, Cell value)
		{
			_connection.Store(name, value);
		}

		public Cell Retrieve(string name)
		{
			return _connection.Retrieve(name);
		}
		public bool StyleLoaded(long styleId)
		{
			return StyleLoaded(styleId, _currentDocument);
		}

		private bool StyleLoaded(long styleId, VirtualDocument document)
		{
			// Checks the document's own styles first, then walks up through its parents.
			return document.Styles.Contains(styleId) || StyleLoadedInParent(styleId, document);
		}
		private bool StyleLoadedInParent(long styleId, VirtualDocument document)
		{
			int parentid = document.ParentDocumentId;
			VirtualDocument parent = RootDocument.GetChildDocument(parentid);
			// Recursion stops when the parent lookup returns the same document, such as one whose
			// ParentDocumentId resolves to itself.
			if (!ReferenceEquals(parent, document))
				return StyleLoaded(styleId, parent);
			return false;
		}

		public async Task<AccessGrant> StartEditing()
		{
			AccessGrant grant = await Page.GetAccess();
			return grant;
		}
	}
}
