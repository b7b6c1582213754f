/*
 * A debug message exposing its timestamp and a preview string.
 */
using System;

namespace Velvizo.ModelerEngine.Execution {

    public interface IDebugMessage {

        DateTime TimeStamp { get; }

        string Preview { get; }

    }
}
