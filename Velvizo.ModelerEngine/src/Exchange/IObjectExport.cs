/*
 * An exported object record with a key, consolidated into an ImportContext as new or as an update,
 * with error output.
 */
using System;

namespace Velvizo.ModelerEngine.Exchange {

    using Solution;

    internal interface IObjectExport {

        ObjectRecord Object { get; set; }

        string Key { get; }

        bool ConsolidateNew(ImportContext context, out string error);

        bool ConsolidateUpdate(ImportContext context, out string error);
    }

}
