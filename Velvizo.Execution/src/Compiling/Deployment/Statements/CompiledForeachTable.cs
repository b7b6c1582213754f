/*
 * Runs a loop body once for each row that a database cursor yields from a table and index, after
 * narrowing the cursor with a base view, evaluated where conditions and an optional offset and
 * limit. Execute builds and opens the cursor, registers it under CursorName through a
 * CursorInstance, and hands it to RunForeachLoop. RunForeachLoop steps the cursor and calls
 * RunOneLap per row; RunOneLap runs Block and records in a shared LapRecord whether to stop and
 * whether a return must propagate. A Break inside the block ends only this loop, while a Return
 * ends it and is passed on to the caller.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using System.Collections.Generic;
using System.Threading.Tasks;
using Velvizo.Database.Structure;
using System;
using Velvizo.Execution.Compiling.Deployment.Blocks;

namespace Velvizo.Execution.Compiling.Deployment.Statements
{
    /// <summary>
    /// A compiled foreach statement over the rows of a table.
    /// </summary>
    [Serializable]
    public sealed class CompiledForeachTable : ICompiledStatement
    {
        /// <summary>
        /// Gets or sets the cursor name.
        /// </summary>
        public string CursorName
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the table identifier.
        /// </summary>
        public long TableId
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the index identifier.
        /// </summary>
        public int IndexId
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the conditions,
        /// </summary>
        public CompiledConditions Conditions
        {
            get; set;
        }

        /// <summary>
        /// Gets the base view.
        /// </summary>
        public CompiledView BaseView
        {
            get; private set;
        } = new CompiledView();

        /// <summary>
        /// Gets or sets the block.
        /// </summary>
        public CompiledBlock Block
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the offset.
        /// </summary>
        public ICompiledExpression OptionalOffset
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the limit.
        /// </summary>
        public ICompiledExpression OptionalLimit
        {
            get; set;
        }

        /// <summary>
        /// Executes the current instance on the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>A <see cref="Task{StatementExecutionResult}"/> that represents the asynchronous
        /// operation.</returns>
        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            // When Conditions is null, specs stays null and the cursor receives no where
            // conditions at all.
            List<WhereConditionSpecs> specs = null;

            if (Conditions != null)
            {
                // Conditions are evaluated before the cursor is created, so a failure here leaves
                // no cursor needing disposal.
                specs = await Conditions.Execute(context);
            }

            using (var cursor = context.Database.CreateCursor(TableId, IndexId, 0))
            {
                // The compiled base view is copied into the cursor's own specs; this and every
                // setting below must happen before the cursor is opened.
                BaseView.AddToSpecs(cursor.Specs.BaseView);

                if (specs != null)
                {
                    AddConditions(specs, cursor.Specs);
                }

                if (OptionalOffset != null)
                {
                    // The expression result is cast straight to int and used as the number of rows
                    // to skip.
                    cursor.Specs.Offset = (int)(await OptionalOffset.Execute(context));
                }

                if (OptionalLimit != null)
                {
                    cursor.Specs.Limit = (int)(await OptionalLimit.Execute(context));
                }

                await cursor.OpenAsync();

                // The instance makes the cursor reachable under CursorName while the block runs,
                // and the nested using disposes it before the cursor itself.
                using (var instance = new CursorInstance(CursorName, cursor, context))
                {
                    return await RunForeachLoop(context, cursor);
                }
            }
        }

        private async Task<StatementExecutionResult> RunForeachLoop(IExecutionContext context, ICursor cursor)
        {
            var lap = new LapRecord()
            {
                ForceReturn = false,
                Stay = true
            };

            // Stay is tested first, so after a Break or Return NextAsync is not called again.
            while (lap.Stay && await cursor.NextAsync())
            {
                await RunOneLap(context, lap);
            }

            // A Break is consumed here and yields None, so the enclosing code carries on; only a
            // Return is propagated.
            if (lap.ForceReturn)
            {
                return StatementExecutionResult.Return;
            }
            else
            {
                return StatementExecutionResult.None;
            }
        }

        private async Task RunOneLap(IExecutionContext context, LapRecord lap)
        {
            // Any other result, such as None, leaves the lap record unchanged and the loop moves
            // on to the next row.
            var result = await Block.Execute(context);

            switch (result)
            {
                case StatementExecutionResult.Return:
                    {
                        lap.Stay = false;
                        lap.ForceReturn = true;

                        break;
                    }

                case StatementExecutionResult.Break:
                    {
                        lap.Stay = false;

                        break;
                    }
            }
        }

        /// <summary>
        /// A mutable holder is used because the async RunOneLap cannot take ref parameters, so it
        /// reports stop and return decisions through this shared object.
        /// </summary>
        private sealed class LapRecord
        {
            public bool Stay
            {
                get; set;
            }

            public bool ForceReturn
            {
                get; set;
            }
        }

        private void AddConditions(List<WhereConditionSpecs> conditions, CursorSpecs specs)
        {
            // Conditions are added in list order; an empty list adds none, which matches having no
            // conditions.
            foreach (var spec in conditions)
            {
                specs.AddCondition(spec.FieldId, spec.Operator, spec.Value);
            }
        }
    }
}
