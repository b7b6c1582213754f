/*
 * Declares the modes for measuring or applying transport impact, and the kinds of usage beacon.
 */
using System.Security;
using System.Drawing.Text;
using System.Drawing.Imaging;

using Velvizo;
using Velvizo.Extensibility;
using Velvizo.Execution.Lexing;
using Velvizo.Database.Structure;
using Velvizo.Standalone;

using SD = System.Drawing;
using SC = System.ComponentModel;
using Db = Velvizo.Database.Interfaces;

namespace Velvizo.ModelerEngine.Commands.Transport {
    using Common;
    using Solution;

    /// <summary>
    /// Values start at 1, so a default-initialized ImpactMode (0) matches none of the named
    /// members.
    /// </summary>
    public enum ImpactMode {
        CalculateOnly = 1,
        CalculateAndExecute = 2,
        ExecuteFromPreviousResult = 3
    }

    /// <summary>
    /// Login is 0, so an unset UsageBeaconType reads as Login.
    /// </summary>
    public enum UsageBeaconType {
        Login = 0,
        Logout = 1
    }
}
