/*
 * Resolves a table node's parts for the statement compilers: an optional variable, the table id
 * and the cursor name. Compile succeeds only when the variable (if one is named) and the table
 * both resolve. Errors are added to the context's error list as they are found, and on failure the
 * out node is null.
 */
using Velvizo.Database.Structure;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Statements;
using Velvizo.Execution.Compiling.Deployment.Common;

namespace Velvizo.Execution.Compiling.Compilers
{
    internal sealed class TableNodeCompiler
    {
        private readonly FunctionCompileContext _context;
        private readonly TableNode _node;
        public TableNodeCompiler(FunctionCompileContext context, TableNode node)
        {
            _context = context;
            _node = node;
        }
        public bool Compile(out CompiledTableNode node)
        {
            int variableId;
            bool local;
            long tableId;
            // The && short-circuits, so an undeclared variable stops the compile before the table
            // lookup and only the first of the two errors is reported.
            if (GetOptionalVariable(out variableId, out local) &&
                GetTableId(out tableId))
            {
                node = new CompiledTableNode
                       {
                           OptionalVariableId = variableId,
                           OptionalVariableLocal = local,
                           TableId = tableId,
                           CursorName = GetCursorName()
                       };
                return true;
            }
            node = null;
            return false;
        }

        private bool GetOptionalVariable(out int variableId, out bool local)
        {
            // With no variable named, the result is id 0, local, and success, so the node compiles
            // without a variable.
            if (string.IsNullOrEmpty(_node.OptionalVariableName))
            {
                variableId = 0;
                local = true;
                return true;
            }
            if (_context.TryGetVariable(_node.OptionalVariableName, out variableId, out local))
            {
                return true;
            }
            _context.Errors.Add(_node.VariableNameToken, Constants.Errors_VariableNotDeclared);
            variableId = 0;
            return false;
        }

        private bool GetTableId(out long tableId)
        {
            if (_context.TryGetTableId(_node.TableIdentifier, out tableId))
            {
                return true;
            }
            _context.Errors.Add(_node.TableToken, Constants.Errors_TableNotDefined);
            tableId = 0L;
            return false;
        }

        private string GetCursorName()
        {
            string name = _node.CursorToken.Text;
            string invalid = null;
            // An invalid identifier is reported with the message Validate returns; only a valid
            // name is then checked for a clash with another identifier at the current level.
            if (!Identifiers.Validate(name, out invalid))
            {
                _context.Errors.Add(_node.CursorToken, invalid);
            }
            else if (_context.IdentifierDefinedInCurrentLevel(name))
            {
                _context.Errors.AddDuplicateName(_node.CursorToken);
            }
            return name;
        }
    }
}
