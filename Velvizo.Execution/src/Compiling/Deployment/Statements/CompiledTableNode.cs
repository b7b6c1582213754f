/*
 * Holds the compiled description of one table reference: its table id, a cursor name, and the
 * variable that supplies its prepare array. It is not a statement and does not execute.
 * GetPrepareTree asks the execution context for the array named by the variable id and its local
 * flag.
 */
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Interfaces;
using System;

namespace Velvizo.Execution.Compiling.Deployment.Statements
{
    [Serializable]
    internal sealed class CompiledTableNode
    {
        private long tableId;
        private int optionalVariableId;
        private bool optionalVariableLocal;
        private string cursorName;
        public long TableId { get => tableId; set => tableId = value; }
        public int OptionalVariableId { get => optionalVariableId; set => optionalVariableId = value; }
        public bool OptionalVariableLocal { get => optionalVariableLocal; set => optionalVariableLocal = value; }
        public string CursorName { get => cursorName; set => cursorName = value; }
        public ITreeArray GetPrepareTree(IExecutionContext context)
        {
            return context.GetPrepareArray(OptionalVariableId, OptionalVariableLocal);
        }
    }
}
