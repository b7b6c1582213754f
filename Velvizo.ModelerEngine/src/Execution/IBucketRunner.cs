/*
 * A disposable debug receiver whose execution can be stopped.
 */
using System;

namespace Velvizo.ModelerEngine.Execution {

    public interface IBucketRunner : Velvizo.Execution.Running.IDebugReceiver, IDisposable {

        void StopExecution();
    }
}
