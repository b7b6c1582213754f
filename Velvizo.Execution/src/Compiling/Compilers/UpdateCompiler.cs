/*
 * Compiles an update statement by resolving its target table, then its field values and conditions
 * against that table and cursor, and combines the three into a CompiledUpdate; any failure yields
 * a CompiledErrorStatement.
 */
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Statements;

namespace Velvizo.Execution.Compiling.Compilers
{
    internal sealed class UpdateCompiler
    {
        private readonly FunctionCompileContext _context;
        private readonly UpdateStatement _statement;

        public UpdateCompiler(FunctionCompileContext context, UpdateStatement statement)
        {
            _context = context;
            _statement = statement;
        }

        public ICompiledStatement Compile()
        {
            TableNodeCompiler nodeCompiler = new TableNodeCompiler(_context, _statement.Table);
            FieldValuesCompiler valuesCompiler = new FieldValuesCompiler(_context, _statement.Values);
            ConditionsCompiler conditionsCompiler = new ConditionsCompiler(_context, _statement.Conditions);
            CompiledTableNode table;
            CompiledFieldValues values;
            CompiledConditions conditions;
            // Order matters: values and conditions need the table id and cursor name, and the
            // short-circuit ensures the table is non-null before they are read; a failed stage
            // also skips the later stages and their errors.
            if (nodeCompiler.Compile(out table) &&
                valuesCompiler.Compile(table.TableId, table.CursorName, out values) &&
                conditionsCompiler.Compile(table.TableId, table.CursorName, out conditions))
            {
                return new CompiledUpdate
                       {
                           Table = table,
                           Values = values,
                           Conditions = conditions
                       };
            }
            return new CompiledErrorStatement();
        }
    }
}
