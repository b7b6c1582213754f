/*
 * Compiles a foreach over a table into a CompiledForeachTable that is driven by a named cursor.
 * Compile first rejects a cursor name that is already a cursor or is defined in the current level.
 * It then resolves the table and optional index from the table identifier and compiles any
 * conditions, offset and limit. Next it requests the table's primary-key fields on the base view,
 * and finally it compiles the body. Each failure returns a CompiledErrorStatement instead of a
 * partial statement. The cursor is registered in the context only while the body compiles.
 */
using System.Runtime.CompilerServices;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.SyntaxTree.Statements;
namespace Velvizo.Execution.Compiling.Compilers
{
    internal sealed class ForeachTableCompiler
    {
        private readonly ForeachTable _statement;
        private readonly FunctionCompileContext _context;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ForeachTableCompiler(FunctionCompileContext context, ForeachTable statement)
        {
            _statement = statement;
            _context = context;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ICompiledStatement Compile()
        {
            // The name check runs before the table is resolved. A duplicate name is reported on
            // its own, and the table is then never examined.
            if (_context.ContainsCursor(_statement.VariableName) || _context.IdentifierDefinedInCurrentLevel(_statement.VariableName))
            {
                _context.Errors.AddDuplicateName(_statement.TokenVariable);
                return new CompiledErrorStatement();
            }

            if (ValidateTable(out var tableId, out var indexId))
            {
                return Compile(tableId, indexId);
            }

            // This error is reached both when the table is unknown and when a named index is
            // missing. A bad index is therefore reported with the same InvalidTable message at the
            // table token.
            _context.Errors.Add(_statement.TokenTable, Resources.InvalidTable);
            return new CompiledErrorStatement();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateTable(out long tableId, out int indexId)
        {
            if (Descriptor.TryParse(_statement.TableIdentifier, out var descriptor))
            {
                // The descriptor's tail is taken as the index name and then cleared, so the table
                // id is looked up from the descriptor without its index part.
                var indexName = descriptor.Tail;
                descriptor.Tail = "";
                if (_context.TryGetTableId(descriptor, out tableId))
                {
                    // When there is no index name, the index id is 0.
                    if (string.IsNullOrEmpty(indexName))
                    {
                        indexId = 0;
                        return true;
                    }

                    // If the named index does not exist on the resolved table, this returns false,
                    // and Compile reports it as an invalid table.
                    return ValidateIndex(indexName, tableId, out indexId);
                }
            }

            tableId = 0;
            indexId = 0;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateIndex(string name, long tableId, out int indexId)
        {
            return _context.System.GetTable(tableId).TryGetIndex(name, out indexId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ICompiledStatement Compile(long tableId, int indexId)
        {
            // Conditions stay null when the statement has none. If ConditionsCompiler reports
            // failure, no further error is added here and an error statement is returned.
            CompiledConditions conditions = null;
            if (_statement.Conditions != null && !new ConditionsCompiler(_context, _statement.Conditions).Compile(tableId, _statement.VariableName, out conditions))
            {
                return new CompiledErrorStatement();
            }

            var statement = new CompiledForeachTable
            {
                CursorName = _statement.VariableName,
                TableId = tableId,
                IndexId = indexId,
                Conditions = conditions,
                OptionalOffset = CompileOptionalExpression(_statement.Offset),
                OptionalLimit = CompileOptionalExpression(_statement.Limit),
            };

            // The base view is named and given its primary-key fields before the body is compiled.
            statement.BaseView.ViewName = Resources.BaseView;
            AddPrimaryKeyFields(statement);
            AddBlock(statement);
            return statement;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ICompiledExpression CompileOptionalExpression(IExpression expression)
        {
            if (expression == null)
            {
                return null;
            }

            return expression.CompileExpression(_context);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddBlock(CompiledForeachTable statement)
        {
            // AddCursor and RemoveCursor bracket the body compile, so the cursor is visible inside
            // the body only. Removing it by name afterwards means a later loop reusing the name
            // passes the ContainsCursor check in Compile.
            _context.AddCursor(statement);
            statement.Block = _statement.MainBody.CompileBlock(_context, BlockTypes.ForeachBlock);
            _context.RemoveCursor(statement.CursorName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddPrimaryKeyFields(CompiledForeachTable statement)
        {
            var table = _context.System.GetTable(statement.TableId);
            // Every primary-key field position of the table is requested on the base view,
            // whatever the body itself reads.
            foreach (var fieldIndex in table.PrimaryKey.Positions)
            {
                statement.BaseView.RequestField(fieldIndex);
            }
        }
    }
}
