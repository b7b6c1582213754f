/*
 * Reads and edits the space-separated class attribute of one VirtualElement, treating each class
 * as a whole word. Every operation rereads the attribute and locates the class with FindClass.
 * Edits are written back through EditAttribute, so the editor keeps no state beyond the element it
 * wraps.
 */
using System;

namespace Velvizo.Execution.Server.VirtualDom
{
    internal sealed class ClassEditor
    {
        public const string AttributeClass = "class";

        private readonly VirtualElement _element;

        public ClassEditor(VirtualElement element)
        {
            _element = element;
        }

        /// <summary>
        /// A null or empty name always counts as present.
        /// </summary>
        public bool HasClass(string className)
        {
            return string.IsNullOrEmpty(className) || FindClass(_element.GetAttributeValue(AttributeClass), className) >= 0;
        }

        public void AddClass(string className)
        {
            if (!string.IsNullOrEmpty(className))
            {
                var current = _element.GetAttributeValue(AttributeClass) ?? "";
                // An absent or empty attribute becomes just the new class. Otherwise the class is
                // appended after one space only when FindClass does not find it, so repeated adds
                // leave a single copy.
                if (string.IsNullOrEmpty(current))
                {
                    _element.EditAttribute(AttributeClass, className);
                }
                else if (FindClass(current, className) == -1)
                {
                    _element.EditAttribute(AttributeClass, current + " " + className);
                }
            }
        }

        public void RemoveClass(string className)
        {
            if (!string.IsNullOrEmpty(className))
            {
                var current = _element.GetAttributeValue(AttributeClass);
                var index = FindClass(current, className);
                if (index >= 0)
                {
                    // Cutting a word out leaves a doubled or edge space, which Trim and Replace
                    // tidy. Removing "b" from "a b c" cuts at index 2 to give "a  c", which then
                    // becomes "a c".
                    current = current.Remove(index, className.Length).Trim().Replace("  ", " ");
                    _element.EditAttribute(AttributeClass, current);
                }
            }
        }

        /// <summary>
        /// Returns the start index of className as a whole space-delimited word, or -1. For
        /// example, "active" in "btn active" hits the EndsWith case and returns 10 - 6 = 4. "act"
        /// returns -1 because no case matches part of a word.
        /// </summary>
        private int FindClass(string current, string className)
        {
            if (current == className)
            {
                return 0;
            }
            else if (string.IsNullOrEmpty(current))
            {
                return -1;
            }
            else if (current.StartsWith(className + " "))
            {
                return 0;
            }
            else if (current.EndsWith(" " + className))
            {
                return current.Length - className.Length;
            }
            else
            {
                var index = current.IndexOf(" " + className + " ");
                if (index == -1)
                {
                    return -1;
                }
                else
                {
                    // Step past the leading space so the index points at the class name itself.
                    return index + 1;
                }
            }
        }
    }
}
