/*
 * Defines object builders and the context they run against: the context lists packages, searches
 * and previews tables, resolves or creates styles, builds forms and checks reserved keywords,
 * while each builder has a name and description and returns an Int64 from Run.
 */
using System;
using System.Collections.Generic;

namespace Velvizo.ModelerEngine.Designers.Main {
    public interface IObjectBuildContext {
        
        long CurrentPackageId { get; }

        Dictionary<long,string> ListPackages();
        List<TablePreview> SearchTables(long packageId, string searchText);

        Tables.TableInfo GetTableStructure(long tableId);
        TablePreview GetTablePreview(long tableId);

        bool TryGetStyleId(long packageId, string name, out long styleId);
        bool CreateStyle(CreateStyleRequest request, out long styleId, out string error);

        Int64 BuildForm(FormBuildSpecs specs);

        bool IsReservedKeyword(string identifier);
    }

    public interface IObjectBuilder {

        string BuilderName { get; }

        string BuilderDescription { get; }

        Int64 Run(IObjectBuildContext context);

    }
}
