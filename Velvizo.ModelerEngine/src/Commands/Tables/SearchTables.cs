/*
 * Finds table objects in one package whose field 9 value starts with any space-separated word of
 * the search text, and merges the hits into one result list. ExecuteValidated splits the text and
 * calls SearchTerm once per distinct word. Each call opens a fresh cursor on the object table, and
 * ProcessRow adds a row to Response.Results only for object ids not yet seen during this Execute.
 * A table matching several words therefore appears once, at the position where it was first found.
 * There is no validation step, so Success is set to true whenever the search finishes without
 * throwing.
 */
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Tables
{
    /// <summary>Searches for tables (objects with ObjectType_ = Table) by name.</summary>
    public sealed class SearchTables : ICommand
    {
        private readonly Service _service;

        public RequestInfo Request { get; } = new RequestInfo();
        public ResponseInfo Response { get; } = new ResponseInfo();

        public IResponse GetResponse()
        {
            return Response;
        }

        internal SearchTables(Service service)
        {
            _service = service;
        }

        public void Execute()
        {
            using (var db = _service.OpenSolution())
            {
                ExecuteValidated(db);
                Response.Success = true;
            }
        }

        private void ExecuteValidated(IConnection db)
        {
            // Shared across all terms, so ids found by an earlier term are skipped by later ones.
            var tablesFound = new System.Collections.Generic.HashSet<long>();

            // Search once per space-delimited term
            var seen = new System.Collections.Generic.HashSet<string>();
            foreach (var term in Request.SearchText.Split(' '))
            {
                // Repeated words are searched once: for "grid grid row", only "grid" and "row"
                // open cursors.
                if (seen.Contains(term)) continue;
                seen.Add(term);
                SearchTerm(db, term, tablesFound);
            }
        }

        private void SearchTerm(IConnection db, string term, System.Collections.Generic.HashSet<long> tablesFound)
        {
            var objectTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);

            // Request.MaxRows is passed to every cursor, one per distinct term.
            using (var cursor = db.CreateCursor(objectTableId, 4, Request.MaxRows))
            {
                InitializeCursor(term, cursor);
                while (cursor.Next())
                {
                    ProcessRow(cursor, tablesFound);
                }
            }
        }

        private void InitializeCursor(string term, ICursor cursor)
        {
            cursor.Specs.AddField(SolutionDbBuilder.ObjectFields.ObjectId);
            cursor.Specs.AddField(SolutionDbBuilder.ObjectFields.PackageId);
            cursor.Specs.AddField(SolutionDbBuilder.ObjectFields.Name);
            cursor.Specs.AddField(SolutionDbBuilder.ObjectFields.Description);

            // Both equality conditions restrict hits to table objects of the requested package.
            cursor.Specs.AddEqualCondition(SolutionDbBuilder.ObjectFields.PackageId, Request.PackageId);
            cursor.Specs.AddEqualCondition(SolutionDbBuilder.ObjectFields.ObjectType, (int)Velvizo.Execution.Server.Front.UserObjectType.Table);
            // The term is upper-cased and suffixed with %, making a prefix pattern: "grid" becomes
            // "GRID%".
            cursor.Specs.AddCondition(9, Velvizo.Database.Operation.CursorConditionOperator.Like, term.ToUpperInvariant() + "%");

            cursor.Open();
        }

        private void ProcessRow(ICursor cursor, System.Collections.Generic.HashSet<long> tablesFound)
        {
            long objectId = 0;
            // Read indexes are 1-based and follow the AddField order: 1 ObjectId, 2 PackageId, 3
            // Name, 4 Description.
            cursor.Read(1, out objectId);

            // The id is read first, so a duplicate row returns before its other three columns are
            // read.
            if (tablesFound.Contains(objectId))
            {
                return;
            }

            tablesFound.Add(objectId);

            long packageId = 0;
            cursor.Read(2, out packageId);
            string tableName = null;
            cursor.Read(3, out tableName);
            string description = null;
            cursor.Read(4, out description);

            var row = new ResultRow
            {
                TableId = objectId,
                TableName = tableName,
                Description = description,
                PackageId = packageId
            };

            // Rows are appended in discovery order: all new hits of the first term, then the new
            // hits of each later term.
            Response.Results.Add(row);
        }

        public class RequestInfo
        {
            public long PackageId { get; set; }
            public string SearchText { get; set; }
            /// <summary>
            /// Defaults to 100 unless the caller sets it before Execute.
            /// </summary>
            public int MaxRows { get; set; } = 100;
        }

        public class ResponseInfo : IResponse
        {
            public bool Success { get; set; }
            public string UserErrorMessage { get; set; }
            public System.Collections.Generic.List<ResultRow> Results { get; private set; }

            internal ResponseInfo()
            {
                Results = new System.Collections.Generic.List<ResultRow>();
            }
        }

        public class ResultRow
        {
            public long TableId { get; set; }
            public string TableName { get; set; }
            public string Description { get; set; }
            public long PackageId { get; set; }

            /// <summary>
            /// Returns only the name, so wherever a row is rendered as text it shows the table
            /// name.
            /// </summary>
            public override string ToString()
            {
                return TableName;
            }
        }
    }
}
