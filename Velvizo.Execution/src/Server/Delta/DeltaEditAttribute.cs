/*
 * Edits an attribute on a located virtual element, converting the server-side Cell value into
 * browser text during Apply. When a select's value changes, it also keeps the selected flags of
 * its options in step. Call Apply before GetClientVersion, because the client copy takes the text
 * that Apply stores; called earlier, its Value is null. DeltaEditAttributeClient is the client
 * form that carries only strings, and it cannot be applied itself.
 */
using Velvizo.Execution.Server.VirtualDom;
using System;

namespace Velvizo.Execution.Server.Delta
{
    [Serializable]
    internal sealed class DeltaEditAttribute : IDelta
    {
        private IDeltaTarget _target;
        private string _attributeName;
        private Extensibility.Operation.Cell _environmentValue;
        /// <summary>
        /// Filled in by Apply and then read by both the option update and GetClientVersion.
        /// </summary>
        private string _textValue;
        public DeltaType DeltaType
        {
            get
            {
                return Delta.DeltaType.EditAttribute;
            }
        }
        public bool SendAfterLoad()
        {
            return false;
        }
        public IDeltaTarget Target
        {
            get { return this._target; }
            set { this._target = value; }
        }
        public string Attribute
        {
            get { return this._attributeName; }
            set { this._attributeName = value; }
        }
        public Extensibility.Operation.Cell Value
        {
            get { return this._environmentValue; }
            set { this._environmentValue = value; }
        }
        public void Apply(VirtualDocument document)
        {
            VirtualElement element = this._target.Locate(document);
            // The converted text is kept in a field so that the later steps use exactly the string
            // the attribute received.
            this._textValue = element.GetBrowserValue(Value);
            element.EditAttribute(_attributeName, _textValue);
            SetOptionSelectedIfNeeded(element);
        }
        private void SetOptionSelectedIfNeeded(VirtualElement element)
        {
            if (element.IsSelect && Attribute == Extensibility.HtmlElements.HtmlAttributes.Value)
            {
                UpdateChildOptions(element);
            }
        }
        private void UpdateChildOptions(VirtualElement parent)
        {
            // Only direct children are visited, so options nested inside another child element are
            // left alone. An option is selected only when its value attribute equals the new text
            // exactly: setting "b" marks the option valued "b" and clears the flag on every other
            // direct option.
            foreach (IVirtualNode childNode in parent.ChildNodes)
            {
                if (childNode is VirtualElement childElement)
                {
                    if (childElement.IsOption)
                    {
                        bool selected = childElement.GetAttributeValue(Extensibility.HtmlElements.HtmlAttributes.Value) == _textValue;
                        childElement.SetFlagAttribute(Extensibility.HtmlElements.HtmlAttributes.Selected, selected);
                    }
                }
            }
        }
        public IDelta GetClientVersion()
        {
            return new DeltaEditAttributeClient()
            {
                Attribute = this._attributeName,
                Target = this._target,
                Value = this._textValue
            };
        }
    }
    [Serializable]
    internal sealed class DeltaEditAttributeClient : IDelta
    {
        private IDeltaTarget _target;
        private string _attributeName;
        private string _value;
        public IDeltaTarget Target
        {
            get { return this._target; }
            set { this._target = value; }
        }
        public string Attribute
        {
            get { return this._attributeName; }
            set { this._attributeName = value; }
        }
        public string Value
        {
            get { return this._value; }
            set { this._value = value; }
        }
        public DeltaType DeltaType
        {
            get
            {
                return Delta.DeltaType.EditAttribute;
            }
        }
        public bool SendAfterLoad()
        {
            return false;
        }
        public void Apply(VirtualDocument document)
        {
            // Applying the client form to a virtual document always throws; only
            // DeltaEditAttribute updates the server copy.
            throw new InvalidOperationException();
        }
        public IDelta GetClientVersion()
        {
            return this;
        }
    }
}
