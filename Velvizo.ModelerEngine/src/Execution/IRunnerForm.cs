/*
 * Exposes the InvokeRequired and Invoke pair, matching the Windows Forms Control signatures.
 */
using System;

namespace Velvizo.ModelerEngine.Execution {

    public interface IRunnerForm {

        bool InvokeRequired { get; }

        object Invoke(Delegate deleg, params object[] list);
    }
}
