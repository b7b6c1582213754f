/*
 * Holds the root of a virtual DOM tree together with the bookkeeping that rendering needs.
 * Top-level nodes live in an ordered list, and Map indexes elements by id so lookups avoid a tree
 * walk; the internal Notify methods keep that index in step as elements are removed or renamed.
 * Nested documents sit in a flat dictionary keyed by an integer prefix, with 0 meaning this
 * document, and their ParentDocumentId links form the tree that DiscardDocumentTree prunes. Script
 * and stylesheet references, parameter bags, an id counter and a timestamp ride along.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Velvizo.Execution.Server.VirtualDom
{
    [Serializable()]
    public sealed class VirtualDocument : IVirtualContainerNode, IVirtualNode
    {
        /// <summary>
        /// GenerateId puts this in front of the counter value, giving ids such as "_gt_1".
        /// </summary>
        public const string NumeratorPrefix = "_gt_";

        public HtmlAgilityPack.HtmlNodeType NodeType
        {
            get
            {
                return HtmlAgilityPack.HtmlNodeType.Document;
            }
        }

        private readonly List<IVirtualNode> _childNodes = new List<IVirtualNode>();

        public IReadOnlyList<IVirtualNode> ChildNodes { get { return _childNodes; } }

        /// <summary>
        /// Several elements may share an id, so each id maps to a set; a key is removed as soon as
        /// its set empties, so every key present holds at least one element.
        /// </summary>
        private readonly Dictionary<string, HashSet<VirtualElement>> _map = new Dictionary<string, HashSet<VirtualElement>>();

        public IReadOnlyDictionary<string, HashSet<VirtualElement>> Map
        {
            get
            {
                return _map;
            }
        }

        private long _packageId;
        public long PackageId
        {
            get
            {
                return _packageId;
            }
            set
            {
                _packageId = value;
            }
        }

        private long _formId;
        public long FormId
        {
            get
            {
                return _formId;
            }
            set
            {
                _formId = value;
            }
        }

        private bool _onAfterLoadPending;
        public bool OnAfterLoadPending
        {
            get
            {
                return _onAfterLoadPending;
            }
            set
            {
                _onAfterLoadPending = value;
            }
        }

        /// <summary>
        /// Keyed by the prefix a nested document was added under; the lookup methods treat prefix 0
        /// as this document itself and do not read this dictionary for it.
        /// </summary>
        private readonly Dictionary<int, VirtualDocument> _childDocuments = new Dictionary<int, VirtualDocument>();

        private readonly VirtualDocumentStyles _styles = new VirtualDocumentStyles();
        public VirtualDocumentStyles Styles { get { return _styles; } }

        // init 0.
        private int _counterIds = 0;

        /// <summary>
        /// Set to the current UTC time on construction and by UpdateTimeStamp; the setter is
        /// private, so it changes only through those methods or SimulateTimestamp.
        /// </summary>
        private DateTime _documentUtcTimeStamp;
        public DateTime UtcTimeStamp
        {
            get
            {
                return _documentUtcTimeStamp;
            }
            private set
            {
                _documentUtcTimeStamp = value;
            }
        }

        private readonly List<string> _scripts = new List<string>();
        public List<string> Scripts
        {
            get
            {
                return _scripts;
            }
        }

        private string _id;
        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        private string _mainFormAddress;
        public string MainFormAddress
        {
            get
            {
                return _mainFormAddress;
            }
            set
            {
                _mainFormAddress = value;
            }
        }

        private int _parentDocumentId;
        public int ParentDocumentId
        {
            get
            {
                return _parentDocumentId;
            }
            set
            {
                _parentDocumentId = value;
            }
        }

        private string _parentElementId;
        public string ParentElementId
        {
            get
            {
                return _parentElementId;
            }
            set
            {
                _parentElementId = value;
            }
        }

        private string _parentTargetId;
        public string ParentTargetId
        {
            get
            {
                return _parentTargetId;
            }
            set
            {
                _parentTargetId = value;
            }
        }

        public VirtualDocument()
        {
            UpdateTimeStamp();
        }

        /// <summary>
        /// Replaces Variables with a new container on each call; until it is called, Variables is
        /// null.
        /// </summary>
        public void InitializeVariables(int variableCount)
        {
            Variables = new VariablesContainer(variableCount);
        }

        private DocumentScripts _js;
        /// <summary>
        /// The list is created on first use, so a document with no scripts keeps _js null.
        /// </summary>
        public void IncludeJS(string urlOfScript, string option)
        {
            if(_js == null)
            {
                _js = new DocumentScripts();
            }
            _js.IncludeAddress(urlOfScript, option);
        }

        /// <summary>
        /// _js is read when this is called, not when the result is enumerated: if no script was
        /// included yet, the sequence stays empty even if scripts are added before it is iterated.
        /// </summary>
        public IEnumerable<DocumentScripts.Entry> IterateExternalScripts()
        {
            return IterateReferences(_js);
        }

        private static IEnumerable<DocumentScripts.Entry> IterateReferences(DocumentScripts scripts)
        {
            if (scripts == null)
            {
                yield break;
            }
            foreach (var sc in scripts.Scripts)
            {
                yield return sc;
            }
        }

        private DocumentScripts _css;
        public void IncludeCSS(string urlOfCss, string option)
        {
            if (_css == null)
            {
                _css = new DocumentScripts();
            }
            _css.IncludeAddress(urlOfCss, option);
        }

        public IEnumerable<DocumentScripts.Entry> IterateExternalCSS()
        {
            return IterateReferences(_css);
        }

        /// <summary>
        /// Builds a new document that carries over only Id and the parameter container; nodes, map,
        /// child documents, scripts and counter start empty, and the timestamp is the time of this
        /// call.
        /// </summary>
        public VirtualDocument GetStubParameters()
        {
            return new VirtualDocument()
            {
                Id =  this.Id,
                _links = this._links,
            };
        }

        /// <summary>
        /// Removes the child document under parentId and every child whose ParentDocumentId chain
        /// leads to it. Example: with 1 (parent 0), 2 (parent 1), 3 (parent 2) and 4 (parent 0),
        /// discarding 1 removes 1, 2 and 3 and keeps 4. Keys are gathered first because removing
        /// from a Dictionary while enumerating it throws.
        /// </summary>
        public void DiscardDocumentTree(int parentId)
        {
            var keysToRemove = new List<int>();
            foreach (var kvp in _childDocuments)
            {
                if (IsDescendantOf(parentId, kvp.Key))
                {
                    keysToRemove.Add(kvp.Key);
                }
            }

            foreach (var kvk in keysToRemove)
            {
                _childDocuments.Remove(kvk);
            }
        }

        /// <summary>
        /// Walks up ParentDocumentId links until it meets parentId (true) or reaches 0 or an
        /// unknown prefix (false). A document counts as its own descendant, and because the
        /// equality test comes first, parentId 0 matches every chain that ends at the root.
        /// </summary>
        internal bool IsDescendantOf(int parentId, int documentId)
        {
            if (parentId == documentId)
            {
                return true;
            }
            if (documentId == 0)
            {
                return false;
            }
            VirtualDocument document;
            if (!_childDocuments.TryGetValue(documentId, out document))
            {
                return false;
            }

            return IsDescendantOf(parentId, document.ParentDocumentId);
        }

        public VariablesContainer Variables { get; private set; }

        /// <summary>
        /// Appends without touching Map; element ids get registered through NotifyElementAdded.
        /// </summary>
        public void AddNode(IVirtualNode node)
        {
            _childNodes.Add(node);
        }

        public void InsertNode(int index, IVirtualNode node)
        {
            _childNodes.Insert(index, node);
        }

        /// <summary>
        /// The node is read before removal so that it and its element descendants can be
        /// unregistered from Map; an index out of range throws before anything changes.
        /// </summary>
        public void RemoveNodeAt(int index)
        {
            var node = _childNodes[index];
            _childNodes.RemoveAt(index);
            NotifyNodeRemoved(node);
        }

        /// <summary>
        /// Only the order changes, so Map needs no update.
        /// </summary>
        public void Swap(int index1, int index2)
        {
            var temp = _childNodes[index1];
            _childNodes[index1] = _childNodes[index2];
            _childNodes[index2] = temp;
        }

        public string ElementId
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Registers only this node, and only if it is a VirtualElement with a non-empty id; its
        /// children are not visited, unlike on removal.
        /// </summary>
        internal void NotifyElementAdded(IVirtualNode node)
        {
            var element = node as VirtualElement;
            if (element != null)
            {
                if (!string.IsNullOrEmpty(element.ElementId))
                {
                    AddElementToMap(element);
                }
            }
        }

        private void AddElementToMap(VirtualElement element)
        {
            HashSet<VirtualElement> set;
            if (!_map.TryGetValue(element.ElementId, out set))
            {
                set = new HashSet<VirtualElement>();
                _map.Add(element.ElementId, set);
            }
            set.Add(element);
        }

        internal void NotifyNodeRemoved(IVirtualNode node)
        {
            var element = node as VirtualElement;
            if (element != null)
            {
                NotifyElementRemoved(element);
            }
        }

        /// <summary>
        /// Recurses depth-first through element children so a removed subtree leaves no ids in Map;
        /// children that are not VirtualElement are skipped along with their contents.
        /// </summary>
        private void NotifyElementRemoved(VirtualElement element)
        {
            RemoveElementId(element);
            RemoveChildren(element);
        }

        private void RemoveElementId(VirtualElement element)
        {
            HashSet<VirtualElement> elementSet;
            if (!string.IsNullOrEmpty(element.ElementId))
            {
                if (_map.TryGetValue(element.ElementId, out elementSet))
                {
                    elementSet.Remove(element);
                    if (elementSet.Count == 0)
                    {
                        _map.Remove(element.ElementId);
                    }
                }
            }
        }

        private void RemoveChildren(VirtualElement element)
        {
            foreach (var child in element.ChildNodes)
            {
                var childElement = child as VirtualElement;
                if (childElement != null)
                {
                    NotifyElementRemoved(childElement);
                }
            }
        }

        /// <summary>
        /// Called with the node already carrying its new id. Example: renaming "a" to "b" removes
        /// the node from the "a" set, dropping that key if it empties, then adds it under "b"; an
        /// empty new id only unregisters it.
        /// </summary>
        internal void NotifyIdChanged(VirtualElement node, string oldId)
        {
            if (oldId != node.ElementId)
            {
                HashSet<VirtualElement> elementSet;
                if (!string.IsNullOrEmpty(oldId))
                {
                    if (_map.TryGetValue(oldId, out elementSet))
                    {
                        elementSet.Remove(node);
                        if (elementSet.Count == 0)
                        {
                            _map.Remove(oldId);
                        }
                    }
                }
                NotifyElementAdded(node);
            }
        }

        /// <summary>
        /// When several elements share the id, which one First returns depends on HashSet order and
        /// is not defined; a null id makes the dictionary throw ArgumentNullException.
        /// </summary>
        public bool TryGetElementById(string id, out VirtualElement element)
        {
            HashSet<VirtualElement> nodes;
            if (_map.TryGetValue(id, out nodes))
            {
                element = nodes.First();
                return true;
            }
            element = null;
            return false;
        }

        /// <summary>
        /// Throws ArgumentException instead of returning null when the id is unknown.
        /// </summary>
        public VirtualElement GetElementById(string id)
        {
            VirtualElement element;
            if (TryGetElementById(id, out element))
            {
                return element;
            }
            throw new ArgumentException("No element found with id: " + id);
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the prefix is already used.
        /// </summary>
        public void AddChildDocument(int prefix, VirtualDocument child)
        {
            _childDocuments.Add(prefix, child);
        }

        /// <summary>
        /// Unlike TryGetChildDocument, an unknown non-zero prefix throws KeyNotFoundException.
        /// </summary>
        public VirtualDocument GetChildDocument(int prefix)
        {
            if (prefix == 0)
            {
                return this;
            }
            return _childDocuments[prefix];
        }

        public int ChildDocumentCount { get { return _childDocuments.Count; } }
        public IReadOnlyDictionary<int, VirtualDocument> ChildDocuments { get { return _childDocuments; } }

        public bool TryGetChildDocument(int prefix, out VirtualDocument document)
        {
            if (prefix == 0)
            {
                document = this;
                return true;
            }
            return _childDocuments.TryGetValue(prefix, out document);
        }

        /// <summary>
        /// Each output mode hands this document and the prefix to the matching
        /// VirtualDocumentPrinter method.
        /// </summary>
        public void Print(StringBuilder builder, int prefix)
        {
            VirtualDocumentPrinter.Print(builder, this, prefix);
        }

        public void Email(StringBuilder builder, int prefix)
        {
            VirtualDocumentPrinter.Email(builder, this, prefix);
        }

        public void Compile(StringBuilder builder, int prefix)
        {
            VirtualDocumentPrinter.Compile(builder, this, prefix);
        }

        public void UpdateTimeStamp()
        {
            UtcTimeStamp = DateTime.UtcNow;
        }

        internal void SimulateTimestamp(DateTime utcTime)
        {
            UtcTimeStamp = utcTime;
        }

        /// <summary>
        /// The counter is incremented before use, so the first call returns "_gt_1" and the next
        /// "_gt_2"; the invariant culture keeps the number in plain digits whatever the thread
        /// culture.
        /// </summary>
        public string GenerateId()
        {
            var id = Numerate();
            return NumeratorPrefix + id.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        private int Numerate()
        {
            _counterIds++;
            return _counterIds;
        }

        /// <summary>
        /// Not readonly because GetStubParameters assigns it in an object initializer, which a
        /// readonly field would not allow.
        /// </summary>
        private ParametersContainer _links = new ParametersContainer();
        public int ParameterBagCount
        {
            get
            {
                return _links.Count;
            }
        }

        public ParameterBag CreateParameterBag(long targetId)
        {
            return _links.CreateParameterBag(targetId);
        }

        public bool TryGetParameterBag(string key, long targetId, out ParameterBag bag)
        {
            return _links.TryGetParameterBag(key, targetId, out bag);
        }

        /// <summary>
        /// Only bags flagged AutoDispose are removed, by key; others stay in the container.
        /// </summary>
        public void DisposeIfNeeded(ParameterBag bag)
        {
            if (bag.AutoDispose)
            {
                _links.DisposeParameterBag(bag.Key);
            }
        }

        /// <summary>
        /// Checks the flag of each document in this document's child dictionary, not this
        /// document's own flag and not the dictionaries held by those children.
        /// </summary>
        public bool HasChildAfterLoadPending()
        {
            foreach (var entry in ChildDocuments.Values)
            {
                if (entry.OnAfterLoadPending)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
