/*
 * Lists the rows of the solution database's foreign-key table whose field 4 equals a requested
 * table id, and adds each one's table name and package. A caller sets Request.TableId, calls
 * Execute, then reads Response, which GetResponse also returns. Execute opens a connection and
 * passes it to ExecuteValidated, which walks a filtered cursor. For each row, ProcessResult reads
 * the row, looks up names over the same connection and appends a ResultRow to Response.Results.
 * Success is set only after every row has been processed.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Velvizo.Database.Interfaces;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Tables;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Tables
{
    public sealed class ListInboundForeignKeys : ICommand
    {
        /// <summary>
        /// Source of the solution connection; each Execute call opens its own connection from it.
        /// </summary>
        private readonly Service _service;

        private readonly RequestInfo _request;
        public RequestInfo Request
            => _request;

        private readonly ResponseInfo _response;
        public ResponseInfo Response
            => _response;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IResponse GetResponse()
            => Response;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ListInboundForeignKeys(Service service)
        {
            _request = new RequestInfo();
            _response = new ResponseInfo();
            _service = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Execute()
        {
            // The using declaration disposes the connection when Execute returns or throws, so the
            // cursor and name lookups must finish inside ExecuteValidated.
            using var c = _service.OpenSolution();
            ExecuteValidated(c);
            // This is reached only if no step threw. On an exception, Success keeps its default of
            // false and the exception propagates. With no matching rows, Success is still true and
            // Results is empty.
            Response.Success = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteValidated(IConnection db)
        {
            var ForeignKeysTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.ForeignKey);

            using var cursor = db.CreateCursor(ForeignKeysTableId, 1, 0);
            // Asks for fields 1 through 3, the same fields and order that ProcessResult reads
            // back.
            cursor.Specs.AddFieldRange(1, 3);
            // Only rows whose field 4 equals Request.TableId are returned. If TableId was never
            // set, the filter compares against 0.
            cursor.Specs.AddEqualCondition(4, (Cell)new long?(Request.TableId));
            cursor.Open();
            while (cursor.Next())
            {
                ProcessResult(db, cursor);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessResult(IConnection db, ICursor cursor)
        {
            var TableId = default(long);
            // The three reads follow the requested field range: field 1 is the other table's id,
            // field 2 the key number and field 3 the key name.
            cursor.Read(1, out TableId);
            var ForeignKeyNbr = default(int);
            cursor.Read(2, out ForeignKeyNbr);
            var ForeignKeyName = default(string);
            cursor.Read(3, out ForeignKeyName);

            // The lookup uses the connection the cursor is still open on. Its long out value is
            // discarded, and only the name and package are kept.
            var TableName = TableInfoReader.GetTableName(db, TableId, out long _, out string PackageName);
            var o = new ResultRow()
            {
                TableId = TableId,
                TableName = TableName,
                PackageName = PackageName,
                ForeignKeyNbr = ForeignKeyNbr,
                ForeignKeyName = ForeignKeyName,
            };
            // Rows are appended to the single list created with the response, so each further
            // Execute call adds to the rows that earlier calls added.
            Response.Results.Add(o);
        }

        public class RequestInfo
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public RequestInfo()
            {
            }

            /// <summary>
            /// The table id that ExecuteValidated matches against field 4 of each foreign-key row.
            /// </summary>
            public long TableId
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;
                [MethodImpl(MethodImplOptions.NoInlining)]
                set;
            }
        }

        public class ResponseInfo : IResponse
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public ResponseInfo()
            {
                // The list is created here and has a private setter, so callers can read or modify
                // its contents but cannot replace it.
                Results = new List<ResultRow>();
            }

            public bool Success
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;
                [MethodImpl(MethodImplOptions.NoInlining)]
                set;
            }

            public string UserErrorMessage
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;
                [MethodImpl(MethodImplOptions.NoInlining)]
                set;
            }

            public List<ResultRow> Results
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;
                [MethodImpl(MethodImplOptions.NoInlining)]
                private set;
            }
        }

        /// <summary>
        /// One row per matching foreign key: the table id read from field 1, that table's name and
        /// package, and the key's number and name.
        /// </summary>
        public class ResultRow
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public ResultRow()
            {
            }

            public long TableId
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;
                [MethodImpl(MethodImplOptions.NoInlining)]
                set;
            }

            public string PackageName
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;
                [MethodImpl(MethodImplOptions.NoInlining)]
                set;
            }

            public string TableName
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;
                [MethodImpl(MethodImplOptions.NoInlining)]
                set;
            }

            public int ForeignKeyNbr
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;
                [MethodImpl(MethodImplOptions.NoInlining)]
                set;
            }

            public string ForeignKeyName
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;
                [MethodImpl(MethodImplOptions.NoInlining)]
                set;
            }
        }
    }
}
