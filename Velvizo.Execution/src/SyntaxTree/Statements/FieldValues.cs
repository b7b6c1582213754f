/*
 * Collects FieldAssignmentValue entries in order, in a list created up front so callers add to it
 * instead of replacing it.
 */
using System.Collections.Generic;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;

namespace Velvizo.Execution.SyntaxTree.Statements
{
    /// <summary>
    /// List of attribute values.
    /// </summary>
    internal sealed class FieldValues
    {
        private List<FieldAssignmentValue> _values;
        //list of values
        public List<FieldAssignmentValue> Values { get { return _values; } private set { _values = value; } }
        //constructor
        public FieldValues()
        {
            // The setter is private and used only here, so Values is non-null after construction
            // and outside code can only change the list's contents.
            this.Values = new List<FieldAssignmentValue>();
        }
    }
}
