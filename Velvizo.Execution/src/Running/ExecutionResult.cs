/*
 * Carries a run's result type, error message and stack dump as settable properties.
 */
using System;
using System.Collections.Generic;

namespace Velvizo.Execution.Running
{
    public sealed class ExecutionResult
    {
        public ExecutionResultType ResultType { get; set; }
        public String ErrorMessage { get; set; }
        public List<string> StackDump { get; set; }
    }
}
