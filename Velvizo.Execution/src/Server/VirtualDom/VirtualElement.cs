/*
 * Models one HTML element in a server-side virtual document and keeps its owning VirtualDocument
 * informed when the element is created, when children are removed and when the id attribute
 * changes. The tag name is held in upper case and attribute names are lower-cased by most
 * accessors, so lookups ignore case. Table helpers find TR rows that sit directly under the
 * element or inside TBODY, THEAD or TFOOT children, and use those positions to read, insert,
 * delete and swap rows. Value helpers convert between the string form of an INPUT value and typed
 * Cell values according to the input's type attribute. Printing, compiling and email output go to
 * VirtualDocumentPrinter.
 */
using Velvizo.CommonUI.Reference;
using Velvizo.Extensibility.Operation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters;
using System.Text;
using System.Web;

namespace Velvizo.Execution.Server.VirtualDom
{
    /// <summary>
    /// Serializable element node that owns its attributes, events, pins and child list, and reports
    /// changes to the document passed to its constructor.
    /// </summary>
    [SerializableAttribute()]
    public class VirtualElement
        : IVirtualContainerNode
    {
        public const string AttributeId = "id";

        private string _tagName;
		public string ValueKey
        {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
        }

		/// <summary>
		/// Always reports Element, whatever the tag.
		/// </summary>
		public HtmlAgilityPack.HtmlNodeType NodeType
        {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
            {
                return HtmlAgilityPack.HtmlNodeType.Element;
            }
        }

		/// <summary>
		/// Set by the constructor and by AddAttribute with "id"; the document is told the old value
		/// on each change through AddAttribute.
		/// </summary>
		public string ElementId
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set;
        }

		/// <summary>
		/// Stored upper-cased, so the tag comparisons below match "TR" whether the tag was given as
		/// "tr" or "Tr"; a null tag throws in the setter.
		/// </summary>
		public string TagName
        {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
            {
                return _tagName;
            }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
            {
                _tagName = value.ToUpperInvariant();
            }
        }

        /// <summary>
        /// Owning document, which receives the add, remove and id-change notifications from this
        /// element.
        /// </summary>
        private readonly VirtualDocument _parent;

        /// <summary>
        /// Keys are lower-cased when written through AddAttribute, EditAttribute and
        /// RemoveAttribute; a null value marks a flag attribute such as "checked".
        /// </summary>
        private readonly Dictionary<string, string> _attributes;

        private readonly Dictionary<string, VirtualEvent> _events;

        /// <summary>
        /// Named Cell values attached to the element and kept apart from the HTML attributes.
        /// </summary>
        private readonly Dictionary<string, Cell> _pins;

        /// <summary>
        /// Direct children in document order; elements, text nodes and other node kinds share this
        /// list.
        /// </summary>
        private readonly List<IVirtualNode> _childElements;

		/// <summary>
		/// Clears depth first: each child element empties its own subtree before the document is
		/// told the child itself was removed, so descendants are reported before their ancestors.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ClearContents()
        {
            foreach (IVirtualNode child in _childElements)
            {
                VirtualElement childElement = child as VirtualElement;
                if (childElement != null)
                {
                    childElement.ClearContents();
                }
                _parent.NotifyNodeRemoved(child);
            }
            // Cleared only after the loop, because removing entries while enumerating the list
            // would throw.
            _childElements.Clear();
        }

		/// <summary>
		/// Passing true adds the key with a null value and leaves an existing value untouched;
		/// passing false removes it. The name is used exactly as given and is not lower-cased.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetFlagAttribute(string attribute, bool value)
        {
            if (!value)
            {
                _attributes.Remove(attribute);
            }
            else if(!_attributes.ContainsKey(attribute))
            {
                _attributes.Add(attribute, null);
            }
        }

		/// <summary>
		/// Remove followed by Add overwrites any earlier pin with the same name instead of throwing
		/// on a duplicate key.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetPin(string name, Cell value)
        {
            _pins.Remove(name);
            _pins.Add(name, value);
        }

		/// <summary>
		/// Returns null when no pin has that name.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Cell GetPin(string name)
        {
            Cell retVal;
            if (_pins.TryGetValue(name, out retVal))
            {
                return retVal;
            }
            return null;
        }

		public IReadOnlyDictionary<string, string> Attributes
        {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
            {
                return _attributes;
            }
        }

		public IReadOnlyDictionary<string, VirtualEvent> Events
        {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
            {
                return _events;
            }
        }


		public IReadOnlyList<IVirtualNode> ChildNodes
        {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
            {
                return _childElements;
            }
        }

		/// <summary>
		/// Builds the element with empty collections, records the id and tag, and registers itself
		/// with the document last, so the document sees the id and tag already set.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public VirtualElement(string id, VirtualDocument parent, string tagName)
        {
            _attributes = new Dictionary<string, string>();
            _events = new Dictionary<string, VirtualEvent>();
            _pins = new Dictionary<string, Cell>();
            _childElements = new List<IVirtualNode>();
            ElementId = id;
            _parent = parent;
            TagName = tagName;
            // An empty or null id gives no id attribute, which is how the row and cell elements
            // created below stay anonymous; the id is written straight into the dictionary, so no
            // id-change notification is sent here.
            if (!String.IsNullOrEmpty(id))
            {
                _attributes.Add(AttributeId, id);
            }
            _parent.NotifyElementAdded(this);
        }

		/// <summary>
		/// Appends without notifying the document; only creation and removal send notifications.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddNode(IVirtualNode node)
        {
            _childElements.Add(node);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void InsertNode(int index, IVirtualNode node)
        {
            _childElements.Insert(index, node);
        }

		/// <summary>
		/// TagName is already upper case, and the type value is upper-cased before comparison, so
		/// type="CheckBox" also counts.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsCheckBox()
        {
            string attributeValue;
            return (TagName == "INPUT"
                && _attributes.TryGetValue("type", out attributeValue)
                && !String.IsNullOrEmpty(attributeValue)
                && attributeValue.ToUpperInvariant() == "CHECKBOX");
        }

		/// <summary>
		/// The node is read before removal so the document can be told which node left; a bad index
		/// throws before any notification.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RemoveNodeAt(int index)
        {
            IVirtualNode node = _childElements[index];
            _childElements.RemoveAt(index);
            _parent.NotifyNodeRemoved(node);
        }

		/// <summary>
		/// Editing is remove-then-add, so a null or empty value deletes the attribute. Going
		/// through AddAttribute means a new id updates ElementId and notifies the document.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void EditAttribute(string attribute, string value)
        {
            string qualified = attribute.ToLowerInvariant();
            RemoveAttribute(qualified);
            if (!string.IsNullOrEmpty(value))
            {
                AddAttribute(qualified, value);
            }
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RemoveAttribute(string attribute)
        {
            _attributes.Remove(attribute.ToLowerInvariant());
        }

		/// <summary>
		/// Dictionary.Add throws if the lower-cased name is already present, so callers that
		/// replace a value use EditAttribute. An "id" key also moves ElementId and passes the old
		/// id to the document.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddAttribute(string attribute, string value)
        {
            string key = attribute.ToLowerInvariant();
            if (key == AttributeId)
            {
                string old = ElementId;
                ElementId = value;
                _parent.NotifyIdChanged(this, old);
            }
            _attributes.Add(key, value);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetAttributeValue(string attribute)
        {
            string value;
            return _attributes.TryGetValue(attribute.ToLowerInvariant(), out value) ? value : null;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool HasAttribute(string attribute)
        {
            return _attributes.ContainsKey(attribute.ToLowerInvariant());
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddEvent(string name, VirtualEvent value)
        {
            _events.Add(name, value);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Print(StringBuilder builder, int prefix)
        {
            VirtualDocumentPrinter.Print(builder, this, prefix);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Compile(StringBuilder builder, int prefix)
        {
            VirtualDocumentPrinter.Compile(builder, this, prefix);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            Print(builder, 0);
            return builder.ToString();
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Email(StringBuilder builder, int prefix)
        {
            VirtualDocumentPrinter.Email(builder, this, prefix);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryGetElementType(out HtmlElementType type)
        {
            string typeAttr;
            // A type attribute naming a known type takes precedence over the tag name; otherwise
            // the tag decides, so INPUT type="text" is Input.
            if (_attributes.TryGetValue("type", out typeAttr) && HtmlReference.GetTagElementType(typeAttr.ToUpperInvariant(), out type))
            {
                return true;
            }
            return HtmlReference.GetTagElementType(TagName.ToUpperInvariant(), out type);
        }

		/// <summary>
		/// Reads only the first child and only when it is a text node; its stored HTML is decoded,
		/// so "&amp;amp;" comes back as "&amp;".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetText()
        {
            VirtualText child;
            if (TryGetTextChild(out child))
            {
                var encoded = child.InnerHTML;
                return WebUtility.HtmlDecode(encoded);
            }
            return null;
        }

		/// <summary>
		/// The text is HTML-encoded before storage, so GetText returns the original string; an
		/// existing first text child is overwritten, otherwise a new text node is appended at the
		/// end of the child list.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetText(string text)
        {
            var encoded = HttpUtility.HtmlEncode(text);

            VirtualText child;
            if (TryGetTextChild(out child))
            {
                child.InnerHTML = encoded;
                return;
            }
            CreateTextChild(encoded);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool TryGetTextChild(out VirtualText child)
        {
            if (ChildNodes.Count > 0)
            {
                VirtualText c = ChildNodes[0] as VirtualText;
                if (c != null)
                {
                    child = c;
                    return true;
                }
            }
            child = null;
            return false;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CreateTextChild(string html)
        {
            VirtualText child = new VirtualText();
            child.InnerHTML = html;
            AddNode(child);
        }

		/// <summary>
		/// Each class call builds a fresh ClassEditor over this element, so no class state is kept
		/// between calls.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddClass(string className)
        {
            ClassEditor editor = new ClassEditor(this);
            editor.AddClass(className);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RemoveClass(string className)
        {
            ClassEditor editor = new ClassEditor(this);
            editor.RemoveClass(className);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool HasClass(string className)
        {
            ClassEditor editor = new ClassEditor(this);
            return editor.HasClass(className);
        }

		/// <summary>
		/// Yields each row with the node that holds it and its position in that node's child list.
		/// The position counts every child, text nodes included, so it can be passed straight to
		/// RemoveNodeAt. For children [text, TR, TBODY[TR, text, TR]] the tuples are (TR, this, 1),
		/// (TR, TBODY, 0) and (TR, TBODY, 2).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private IEnumerable<Tuple<VirtualElement, VirtualElement, int>> GetRowTuples()
        {
            int i = 0;
            foreach(IVirtualNode child in ChildNodes)
            {
                VirtualElement rowElement = child as VirtualElement;
                if (rowElement == null)
                {
                    ++i;
                }
                else if (rowElement.IsRowElement)
                {
                    yield return new Tuple<VirtualElement, VirtualElement, int>(rowElement, this, i);
                    ++i;
                }
                else if (rowElement.IsTableBody)
                {
                    int j = 0;
                    foreach (IVirtualNode tbodyRow in rowElement.ChildNodes)
                    {
                        VirtualElement row = tbodyRow as VirtualElement;
                        if (row == null || !row.IsRowElement)
                        {
                            ++j;
                            continue;
                        }
                        yield return new Tuple<VirtualElement, VirtualElement, int>(row, rowElement, j);
                        ++j;
                    }
                    ++i;
                }
                else
                {
                    ++i;
                }
            }
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IEnumerable<VirtualElement> GetRows()
        {
            foreach(var row in GetRowTuples())
            {
                yield return row.Item1;
            }
        }

		/// <summary>
		/// Only direct TH and TD children are returned, so nested cells are skipped and cell
		/// indexes count cells alone.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public IEnumerable<VirtualElement> GetCells()
        {
            foreach (IVirtualNode child in ChildNodes)
            {
                VirtualElement element = child as VirtualElement;
                if (element != null && element.IsCellElement)
                {
                    yield return element;
                }
            }
        }

		/// <summary>
		/// The row index counts rows only, in the order GetRowTuples yields them; a negative index
		/// or one past the last row returns false.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool TryFindRowTuple(int rowIndex, out Tuple<VirtualElement, VirtualElement, int> tuple)
        {
            int j = 0;
            foreach (var current in GetRowTuples())
            {
                if (j == rowIndex)
                {
                    tuple = current;
                    return true;
                }
                ++j;
            }
            tuple = null;
            return false;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryGetRow(int rowIndex, out VirtualElement rowElement)
        {
            Tuple<VirtualElement, VirtualElement, int> element;
            if (TryFindRowTuple(rowIndex, out element))
            {
                rowElement = element.Item1;
                return true;
            }
            rowElement = null;
            return false;            
        }

		/// <summary>
		/// The cell index counts only TH and TD children of the chosen row, so a text node between
		/// cells does not shift it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryGetCell(int rowIndex, int cellIndex, out VirtualElement cell)
        {
            VirtualElement rowElement;
            if (TryGetRow(rowIndex, out rowElement))
            {
                int i = 0;
                foreach(VirtualElement cellElement in rowElement.GetCells())
                {
                    if (i == cellIndex)
                    {
                        cell = cellElement;
                        return true;
                    }
                    ++i;
                }
            }
            cell = null;
            return false;
        }

		public bool IsTable
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
            {
                return (TagName.ToUpperInvariant() == "TABLE");
            }
        }

		public bool IsSelect
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
            {
                return (TagName.ToUpperInvariant() == "SELECT");
            }
        }

		public bool IsOption
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
            {
                return (TagName.ToUpperInvariant() == "OPTION");
            }
        }

		public bool IsInput
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
            {
                return (TagName.ToUpperInvariant() == "INPUT");
            }
        }

		public bool IsTableBody
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
            {
                string tn = TagName.ToUpperInvariant();
                return (tn == "TBODY" || tn == "THEAD" || tn == "TFOOT");
            }
        }

		public bool IsRowElement
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
            {
                return (TagName.ToUpperInvariant() == "TR");
            }
        }

		public bool IsCellElement
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
            {
                string tn = TagName.ToUpperInvariant();
                return (tn == "TH" || tn == "TD");
            }
        }

		public bool IsButton
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
            {
                return (TagName.ToUpperInvariant() == "BUTTON");
            }
        }

		/// <summary>
		/// A null value gives an empty string. For INPUT elements of type datetime-local, date or
		/// time the Cell is cast to DateTime or TimeSpan and written in the browser's fixed format;
		/// every other case uses Cell.ToStoredString.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetBrowserValue(Cell value)
        {
            if(value == null)
            {
                return "";
            }

            string type;
            if(IsInputValue(value, out type))
            {
                type = type.ToLowerInvariant();
                switch (type)
                {
                    case "datetime-local":
                        return ToBrowserDatetime((DateTime)value);
                    case "date":
                        return ToBrowserDate((DateTime)value);
                    case "time":
                        return ToBrowserTime((TimeSpan)value);
                }
            }
            return Cell.ToStoredString(value);
        }

		/// <summary>
		/// Seconds are the finest unit kept, so any milliseconds are dropped; 13:05:09.750 gives
		/// "13:05:09" after the date and "T".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string ToBrowserDatetime(DateTime instant)
        {
            return ToBrowserDate(instant) + "T" + ToBrowserTime(new TimeSpan(instant.Hour, instant.Minute, instant.Second));
        }

		/// <summary>
		/// Only "value", in any case, goes through typed conversion; any other attribute returns
		/// its raw string, or null when missing.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Cell GetManagedAttribute(string attribute)
        {
            if(attribute.ToLowerInvariant() == "value")
            {
                return GetManagedValue();
            }
            return GetAttributeValue(attribute);
        }

		/// <summary>
		/// The typed conversion applies only to INPUT elements with a type attribute; other
		/// elements, or an input without a type, return the raw value string, and a missing value
		/// attribute gives null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Cell GetManagedValue()
        {
            string value;
            if(_attributes.TryGetValue("value", out value))
            {
                string type;
                if(IsInput && _attributes.TryGetValue("type", out type))
                {
                    return GetInputValue(value, ref type);
                }
                return value;
            }
            return null;
        }

		/// <summary>
		/// Unknown types return the text unchanged, while a known type whose text fails to parse
		/// gives null. The "date" case drops any time of day, and "number" uses NumberStyles.Any,
		/// so "1,234.5" parses to 1234.5. The ref parameter receives the lower-cased type.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Cell GetInputValue(string text, ref string type)
        {
            type = type.ToLowerInvariant();
            switch(type)
            {
                case "datetime-local":
                    DateTime datetimeValue;
                    if(DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out datetimeValue))
                    {
                        return datetimeValue;
                    }
                    break;
                case "date":
                    DateTime dateValue;
                    if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateValue))
                    {
                        return new DateTime(dateValue.Year, dateValue.Month, dateValue.Day);
                    }
                    break;
                case "time":
                    TimeSpan timeValue;
                    if (TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out timeValue))
                    {
                        return timeValue;
                    }
                    break;
                case "number":
                    decimal numValue;
                    if(decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out numValue))
                    {
                        return numValue;
                    }
                    break;
                default:
                    return text;
            }
            return null;
        }

		/// <summary>
		/// Fails for non-INPUT elements, a null value, or a missing or null type attribute; type is
		/// null whenever the method returns false early.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsInputValue(Cell value, out string type)
        {
            type = null;
            return IsInput && value != null && _attributes.TryGetValue("type", out type) && type != null;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string ToBrowserDate(DateTime date)
        {
            // YYYY-MM-DD
            return date.ToString("yyyy-MM-dd");
        }

		/// <summary>
		/// The hh specifier is the hours component, so whole days are dropped: a TimeSpan of one
		/// day and 2:03:04 prints "02:03:04".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string ToBrowserTime(TimeSpan time)
        {
            return time.ToString("hh\\:mm\\:ss");
        }

		/// <summary>
		/// The tuple gives the actual holder, so a row inside TBODY is removed from the TBODY
		/// rather than from the table, and the document is notified through RemoveNodeAt.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool DeleteTableRow(int rowIndex)
        {
            Tuple<VirtualElement, VirtualElement, int> row;
            if (TryFindRowTuple(rowIndex, out row))
            {
                VirtualElement parentElement = row.Item2;
                int indexInParent = row.Item3;
                parentElement.RemoveNodeAt(indexInParent);
                return true;
            }
            return false;
        }

		/// <summary>
		/// Counts by enumerating, so the cost grows with the number of child nodes.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public int GetRowCount()
        {
            int retVal = 0;
            foreach (var row in GetRows())
            {
                ++retVal;
            }
            return retVal;
        }

		/// <summary>
		/// A column count of -1 copies the cell count of the first row, which is 0 when the table
		/// has no rows; a row index of -1 appends. Any other index is a position among the body's
		/// child nodes, where text nodes also count.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void InsertRow(int rowIndex, int columns)
        {
            if (columns == -1)
            {
                columns = GetFirstRowColumns();
            }
            if (rowIndex == -1)
            {
                AddRow(columns);
            }
            else
            {
                InsertRowAt(rowIndex, columns);
            }
        }

		/// <summary>
		/// Counts the TH/TD cells of the first row found by GetRowTuples, which may sit directly in
		/// the table or in a section.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private int GetFirstRowColumns()
        {
            int columns = 0;
            VirtualElement firstRow;
            if (TryGetRow(0, out firstRow))
            {
                // Only TH/TD cells of the row are counted.
                foreach (VirtualElement cell in firstRow.GetCells())
                {
                    ++columns;
                }
            }
            return columns;
        }

		/// <summary>
		/// New rows go to the first TBODY when there is one, otherwise straight under this element;
		/// the empty id gives each new element no id attribute.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddRow(int columns)
        {
            VirtualElement parent = GetTableBody();
            VirtualElement rowElement = new VirtualElement("", _parent, "TR");
            parent.AddNode(rowElement);
            rowElement.AddColumns(columns);
        }

		/// <summary>
		/// Only TBODY is matched; THEAD and TFOOT are never chosen, and the element itself is the
		/// fallback.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private VirtualElement GetTableBody()
        {
            foreach (IVirtualNode child in _childElements)
            {
                VirtualElement element = child as VirtualElement;
                if (element != null && element.TagName.ToUpperInvariant() == "TBODY")
                {
                    return element;
                }
            }
            return this;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InsertRowAt(int index, int columns)
        {
            VirtualElement parent = GetTableBody();
            VirtualElement rowElement = new VirtualElement("", _parent, "TR");
            parent.InsertNode(index, rowElement);
            rowElement.AddColumns(columns);
        }

		/// <summary>
		/// Each TD registers with the document through its constructor, and the cells are then
		/// appended in order.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddColumns(int count)
        {
            for (int i = 0; i < count; ++i)
            {
                VirtualElement element = new VirtualElement("", _parent, "TD");
                AddNode(element);
            }
        }

		/// <summary>
		/// Equal indexes and indexes that do not name a row both throw ArgumentException. Rows with
		/// the same holder are swapped in place; rows in different holders are each removed and the
		/// other row is inserted at the freed position.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SwapRows(int rowIndex1, int rowIndex2)
        {
            Tuple<VirtualElement, VirtualElement, int> tuple1, tuple2;
            if (rowIndex1 == rowIndex2
                || !TryFindRowTuple(rowIndex1, out tuple1)
                || !TryFindRowTuple(rowIndex2, out tuple2))
            {
                throw new ArgumentException("Cannot swap the given rows");
            }
            if (tuple1.Item2 == tuple2.Item2) // Same parent
            {
                tuple1.Item2.SwapChildren(tuple1.Item3, tuple2.Item3);
            }
            else
            {
                var parents = tuple1;
                var parents2 = tuple2;
                VirtualElement parent1 = parents.Item2, parent2 = parents2.Item2;
                int index1 = parents.Item3, index2 = parents2.Item3;
                IVirtualNode child1 = parent1.ChildNodes[index1];
                IVirtualNode child2 = parent2.ChildNodes[index2];
                parent1.RemoveNodeAt(index1);
                parent2.RemoveNodeAt(index2);
                parent1.InsertNode(index1, child2);
                parent2.InsertNode(index2, child1);
            }
        }

		/// <summary>
		/// Works on child positions, not row numbers, and equal indexes do nothing. Removing index1
		/// first shifts later nodes left, hence index2 - 1. For [A, B, C, D] with 1 and 3 the list
		/// becomes [A, C], then [A, D, C], then [A, D, C, B]. Each removal also notifies the
		/// document.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SwapChildren(int index1, int index2)
        {
            if (index1 < index2)
            {
                IVirtualNode node1 = _childElements[index1];
                IVirtualNode node2 = _childElements[index2];
                RemoveNodeAt(index1);
                RemoveNodeAt(index2 - 1);
                InsertNode(index1, node2);
                InsertNode(index2, node1);
            }
            else if (index1 > index2)
            {
                // Reordering the arguments lets the shifting logic above assume index1 is the
                // smaller.
                SwapChildren(index2, index1);
            }
        }

		/// <summary>
		/// Only direct children are searched, and the first INPUT, SELECT or TEXTAREA in list order
		/// wins.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetFirstInputChild(out VirtualElement input)
        {
            foreach(IVirtualNode childNode in _childElements)
            {
                VirtualElement element = childNode as VirtualElement;
                if(element != null && element.IsValueElement)
                {
                    input = element;
                    return true;
                }
            }
            input = null;
            return false;
        }

		public bool IsValueElement
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
            {
                string tagName = TagName.ToUpperInvariant();
                return tagName == "INPUT" || tagName == "SELECT" || tagName == "TEXTAREA";
            }
        }
    }
}
