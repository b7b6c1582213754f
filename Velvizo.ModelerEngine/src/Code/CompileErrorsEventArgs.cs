/*
 * Event data carrying the compile error messages reported for a piece of code.
 */
using System;
using System.Collections.Generic;
using Velvizo.ModelerEngine.Modules;

namespace Velvizo.ModelerEngine.Code
{
    public sealed class CompileErrorsEventArgs : EventArgs
    {
        public IReadOnlyList<CompileErrorMessage> Messages { get; set; }
    }
}
