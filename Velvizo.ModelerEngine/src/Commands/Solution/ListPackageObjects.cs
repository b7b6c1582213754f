/*
 * Lists every object that belongs to one package as result rows. Execute opens the solution and
 * reads the package record first, so its name is available for each row. It then opens a cursor on
 * the Object table filtered to rows whose field 3 equals the requested package id, and ProcessRow
 * turns each row into a ResultRow carrying that package name. A package with no objects leaves
 * Rows empty and Success still true.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Transport;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.ModelerEngine.Commands.Solution
{
    public sealed class ListPackageObjects : ICommand
    {
        private readonly Service _service;

        /// <summary>
        /// Defines the command request for this <see cref="ICommand"/> implementation.
        /// </summary>
        public RequestInfo Request => _request;

        private readonly RequestInfo _request;

        /// <summary>
        /// Defines the command response for this <see cref="ICommand"/> implementation.
        /// </summary>
        public ResponseInfo Response => _response;
        private readonly ResponseInfo _response;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IResponse GetResponse()
        {
            return this.Response;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ListPackageObjects(Service service)
        {
            _request = new RequestInfo();
            _response = new ResponseInfo();
            _service = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Execute()
        {
            using (IConnection c = _service.OpenSolution())
            {
                Execute(c);
            }
            Response.Success = true;
        }

        /// <summary>
        /// Loaded once per Execute before any rows are read; ProcessRow uses only its name, so
        /// every row shares the same package name.
        /// </summary>
        private PackageRecord _package;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Execute(IConnection db)
        {
            // Reads the package before the object cursor is opened, so the package record is
            // loaded first, before any object row is read.
            _package = PackageRecord.ReadFromSolution(db, Request.PackageId);
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);
            using (ICursor c = db.CreateCursor(tableId, 3, 0))
            {
                PrepareCursor(c);
                while (c.Next())
                {
                    ProcessRow(c);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PrepareCursor(ICursor cursor)
        {
            // Only fields 1, 2, 5 and 8 are selected, so ProcessRow reads them by their positions
            // 1 to 4 in that order.
            cursor.Specs.AddFieldRange(1, 2);
            cursor.Specs.AddField(5);
            cursor.Specs.AddField(8);
            // Filters on field 3 of the Object table, the column that holds the object's package
            // id.
            cursor.Specs.AddEqualCondition(3, (Cell)new long?(Request.PackageId));
            cursor.Open();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessRow(ICursor cursor)
        {
            long objectId = 0;
            // Position 1 is field 1, the object id; positions 3 and 4 map to fields 5 and 8, the
            // name and description.
            cursor.Read(1, out objectId);
            int objectType = 0;
            cursor.Read(2, out objectType);
            string objectName = null;
            cursor.Read(3, out objectName);
            string description = null;
            cursor.Read(4, out description);
            // The package name comes from _package rather than from a join, because every row
            // belongs to the requested package.
            Response.Rows.Add(new SearchByName.ResultRow
            {
                ObjectId = objectId,
                ObjectType = (Velvizo.Execution.Server.Front.UserObjectType)objectType,
                PackageName = _package.Name,
                ObjectName = objectName,
                Description = description
            });
        }

        public class ResponseInfo : IResponse
        {
            public bool Success { get; set; }
            public string UserErrorMessage { get; set; }

            public List<SearchByName.ResultRow> Rows
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return _rows;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                private set
                {
                    _rows = value;
                }
            }
            private List<SearchByName.ResultRow> _rows;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ResponseInfo()
            {
                _rows = new List<SearchByName.ResultRow>();
            }
        }

        /// <summary>
        /// PackageId defaults to 0 when the caller does not set it.
        /// </summary>
        public class RequestInfo
        {
            public long PackageId
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return _packageId;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    _packageId = value;
                }
            }
            private long _packageId;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public RequestInfo()
            {
            }
        }
    }
}
