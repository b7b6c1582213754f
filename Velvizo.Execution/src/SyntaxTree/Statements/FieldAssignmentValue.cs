/*
 * Holds one field name with the expression to assign to it and the token where the pair starts.
 */
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;

namespace Velvizo.Execution.SyntaxTree.Statements
{
    //represents field value
    internal sealed class FieldAssignmentValue
    {
        //value first token
        private IToken _firstToken;
        //attribute name
        private string _fieldName;
        //value expression
        private IExpression _value;
        /// <summary>
        /// FieldName is a plain string, so it is stored as given without being resolved here.
        /// </summary>
        public IToken FirstToken { get { return _firstToken; } set { _firstToken = value; } }
        public string FieldName { get { return _fieldName; } set { _fieldName = value; } }
        public IExpression Value { get { return _value; } set { _value = value; } }
    }
}
