/*
 * Defines a two-step drop contract: ValidateRequest checks the request against a database
 * connection and returns false with an error message, and ExecuteValidated then carries out the
 * work within a transaction.
 */
using System.Drawing.Design;
using System.Drawing.Text;
using System.Drawing.Imaging;

using Velvizo;
using Velvizo.Execution.Lexing;
using Velvizo.Extensibility;
using Velvizo.Standalone;
using Velvizo.Database.Structure;
using Velvizo.ModelerEngine.Common;

using SD = System.Drawing;
using SC = System.ComponentModel;
using Db = Velvizo.Database.Interfaces;

namespace Velvizo.ModelerEngine.Commands.Solution {
    using Front;

    internal interface IDropHelper {

        bool ValidateRequest(Db.IConnection db, out string errorMessage);

        void ExecuteValidated(Db.ITransaction tx);

        bool CodeOnlyConsumers { get; }
    }
}
