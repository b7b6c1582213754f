/*
 * Carries out a compiled insert inside a transaction obtained through
 * DataMethods.ExecuteWithinTransaction. ExecuteInternal evaluates the field values into a
 * dictionary keyed by int and gets the target table from the current transaction. TryInsert then
 * inserts the row, turning any exception into a failure outcome instead of letting it propagate.
 * When the table node names a variable, that outcome is written into its prepared tree. The
 * statement itself always returns None.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Extensibility;
using Velvizo.Extensibility.Interfaces;
using Velvizo.Extensibility.Operation;
using Velvizo.Execution.Running;
using System;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace Velvizo.Execution.Compiling.Deployment.Statements
{
    [Serializable]
    sealed class CompiledInsert : ICompiledStatement
    {
        CompiledTableNode table;

        CompiledFieldValues values;

        public CompiledTableNode Table
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return table; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { table = value; }
        }
        public CompiledFieldValues Values
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return values; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { values = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            return await DataMethods.ExecuteWithinTransaction(context, ExecuteInternal);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<StatementExecutionResult> ExecuteInternal(IExecutionContext context)
        {
            ITransaction transaction = context.Database.GetCurrentTransaction();

            // Values are evaluated before the table is looked up. Exceptions from this step or
            // from GetTable are not caught here; only the insert call is guarded.
            Dictionary<int, Cell> val = await Values.Execute(context);

            ITable table = transaction.GetTable(Table.TableId);

            (bool success, long autonumber, string errorMessage) = await TryInsert(table, val);

            PublishResultsIfNeeded(context, success, autonumber, errorMessage);

            return StatementExecutionResult.None;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PublishResultsIfNeeded(IExecutionContext context, bool success, long autonumber, string errorMessage)
        {
            // Results are published only for a positive variable id. For zero or below the outcome
            // is dropped, so a failed insert raises nothing.
            if (Table.OptionalVariableId > 0)
            {
                PublishResults(context, success, autonumber, errorMessage);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<(bool, long, string)> TryInsert(ITable table, Dictionary<int, Cell> values)
        {
            // Any exception becomes (false, 0, message). On success the message is an empty
            // string.
            try 
            {
                long result = await table.Editor.InsertAsync(values);
                return (true, result, "");
            }
            catch (Exception e)
            {
                return (false, 0, e.Message);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PublishResults(IExecutionContext context, bool success, long autonumber, string errorMessage)
        {
            ITreeArray node = Table.GetPrepareTree(context);
            // The autonumber is recorded only for a successful insert returning a positive value.
            // Example: a returned 42 adds MethodId = 42 and Error = false; a returned 0 adds only
            // Error.
            if (success && (autonumber > 0))
            {
                node.AddChildWithValue(Foundation.MethodId, (Cell)autonumber);
            }
            // The Error child is always added and holds the negation of success.
            node.AddChildWithValue(Foundation.Error, (Cell)!success);
            if (!success)
            {
                // The exception message is added only when the insert failed.
                node.AddChildWithValue(Foundation.Plural.Messages, (Cell)errorMessage);
            }
        }
    }
}
