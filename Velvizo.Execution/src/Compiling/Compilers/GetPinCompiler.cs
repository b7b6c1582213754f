/*
 * Compiles a pin-reading call on a table element into a GetPin expression that carries the element
 * id and the compiled row, column and name arguments.
 */
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Compilers
{
    internal sealed class GetPinCompiler : IFunctionCompiler, IMethodCompiler
    {
        private readonly HtmlElementType _type;
        private readonly FunctionCompileContext _context;
        private readonly FunctionCall _call;
        private readonly ElementIdentifier _member;
        public GetPinCompiler(HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member)
        {
            _type = type;
            _context = context;
            _call = call;
            _member = member;
        }
        /* IFunctionCompiler ************************************************/
        public int MinParameters
        {
            // Minimum and maximum are both three, so the call takes exactly a row, a column and a
            // name.
            get { return 3; }
        }
        public int MaxParameters
        {
            get { return 3; }
        }
        /* IMethodCompiler **************************************************/
        public bool AcceptsElementType
        {
            // Only table elements accept this method; any other element type returns false.
            get { return _type == HtmlElementType.Table; }
        }
        public ICompiledExpression CompileExpression()
        {
            // Arguments are read by position: index 0 is the row, 1 the column and 2 the name,
            // each compiled in the same function context, while the element id comes from the
            // identifier the compiler was built with.
            return new GetPin
            {
                ElementId = _member.ElementId,
                Row = _call.Parameters[0].CompileExpression(_context),
                Col = _call.Parameters[1].CompileExpression(_context),
                Name = _call.Parameters[2].CompileExpression(_context)
            };
        }
    }
}
