/*
 * Runs a compiled update of table rows inside a transaction and can report the outcome. Execute
 * hands UpdateInternal to DataMethods.ExecuteWithinTransaction. UpdateInternal evaluates the field
 * values and where conditions, fetches the table from the current transaction and calls its
 * editor. Exceptions from the editor are turned into a failure flag and a message. That outcome is
 * written to a result tree only when the table node has a positive variable id.
 */
namespace Velvizo.Execution.Compiling.Deployment.Statements
{
    using Velvizo.Database.Interfaces;
    using Velvizo.Database.Structure;
    using Velvizo.Execution.Compiling.Deployment.Common;
    using Velvizo.Execution.Compiling.Deployment.Expressions;
    using Velvizo.Execution.Running;
    using Velvizo.Extensibility.Operation;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    [Serializable]
    internal sealed class CompiledUpdate : ICompiledStatement
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            return await DataMethods.ExecuteWithinTransaction(context, UpdateInternal);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        async Task<StatementExecutionResult> UpdateInternal(IExecutionContext context)
        {
            var trx = context.Database.GetCurrentTransaction();
            // Values and conditions are evaluated outside TryUpdate, so an exception thrown while
            // evaluating them is not caught there and propagates.
            var values = await Values.Execute(context);
            var conditions = await Conditions.Execute(context);
            var table = trx.GetTable(Table.TableId);
            var (success, errorMessage) = await TryUpdate(table, values, conditions);

            PublishResultsIfNeeded(context, success, errorMessage);
            // The result is None whether the update succeeded or failed; a failure shows up only
            // in the published results.
            return StatementExecutionResult.None;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void PublishResultsIfNeeded(IExecutionContext context, bool success, string errorMessage)
        {
            // With an id of zero or below nothing is published, and a failed update leaves no
            // trace in the context.
            if (Table.OptionalVariableId > 0)
                PublishResults(context, success, errorMessage);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        async Task<(bool success, string errorMessage)> TryUpdate(
            ITable table, 
            Dictionary<int, Cell> values,
            List<WhereConditionSpecs> conditions)
        {
            try
            {
                await table.Editor.UpdateAsync(values, conditions);
                // On success the message is empty, and PublishResults does not write it in that
                // case.
                return (true, "");
            }
            catch (Exception ex)
            {
                // Only the exception message is kept; the exception type and stack trace are
                // dropped.
                return (false, ex.Message);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void PublishResults(IExecutionContext context, bool success, string errorMessage)
        {
            var block = Table.GetPrepareTree(context);
            // Failed is written on every publish, while ErrorMessage is added only when the update
            // failed.
            block.AddChildWithValue(Cells.Failed, !success);
            if (!success)
                block.AddChildWithValue(Cells.ErrorMessage, errorMessage);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CompiledUpdate()
        {
        }

        public CompiledTableNode Table { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public CompiledFieldValues Values { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public CompiledConditions Conditions { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    }
}
