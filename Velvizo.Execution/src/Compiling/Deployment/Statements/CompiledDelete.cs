/*
 * Deletes rows from one table as a compiled statement. Execute hands ExecuteInternal to
 * DataMethods.ExecuteWithinTransaction. ExecuteInternal evaluates the where conditions, looks up
 * the table by id in the current transaction and asks its editor to delete the matching rows. A
 * failed delete is caught instead of rethrown, so the statement still returns
 * StatementExecutionResult.None. The outcome is written into a result tree only when the table
 * node carries a variable id above zero.
 */
using Velvizo.Database;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Statements
{
    [Serializable]
    internal sealed class CompiledDelete : ICompiledStatement
    {
        public CompiledTableNode Table { get; set; }
        public CompiledConditions Conditions { get; set; }

        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            return await DataMethods.ExecuteWithinTransaction(context, ExecuteInternal);
        }

        private async Task<StatementExecutionResult> ExecuteInternal(IExecutionContext context)
        {
            var current = context.Database.GetCurrentTransaction();
            var list = await Conditions.Execute(context);
            var t = current.GetTable(Table.TableId);
            var (success, errorMessage) = await TryDelete(t, list);
            PublishResultsIfNeeded(context, success, errorMessage);
            return StatementExecutionResult.None;
        }

        private async Task<(bool success, string errorMessage)> TryDelete(ITable table, List<WhereConditionSpecs> list)
        {
            try
            {
                await table.Editor.DeleteAsync(list);
                return (true, "");
            }
            catch (Exception ex)
            {
                // Any exception from the delete becomes a failure flag plus its message, so no
                // exception leaves this step.
                return (false, ex.Message);
            }
        }

        private void PublishResultsIfNeeded(IExecutionContext context, bool success, string errorMessage)
        {
            // An id of zero or below means no variable is bound, so nothing is published.
            if (Table.OptionalVariableId > 0)
                PublishResults(context, success, errorMessage);
        }

        private void PublishResults(IExecutionContext context, bool success, string errorMessage)
        {
            var tree = Table.GetPrepareTree(context);
            tree.AddChildWithValue(Fields.DeleteSuccess, new Cell(!success));
            if (!success)
                tree.AddChildWithValue(Fields.ErrorMessage, new Cell(errorMessage));
        }
    }
}
