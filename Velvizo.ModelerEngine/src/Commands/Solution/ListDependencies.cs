/*
 * Lists every object that the requested objects depend on, directly or through other dependencies,
 * and leaves out the requested objects themselves. Execute first resets the shared id set. It then
 * walks the Dependency table depth-first from each requested id: each row whose field 1 equals the
 * consumer gives one dependency id in field 2. Next it removes the requested ids from the set and
 * looks up each remaining id in the Object table, including the package name, to build the
 * response rows. _set is both the visited set for the walk and the result set, so InitializeSet
 * must run before AddDependencies and FilterSet must run after it.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Transport;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.ModelerEngine.Commands.Solution
{
    public sealed class ListDependencies : ICommand
    {
        private readonly Service _service;

        /// <summary>
        /// Defines the variables needed to conduct the search.
        /// </summary>
        public RequestInfo Request => _request;

        private readonly RequestInfo _request;

        /// <summary>
        /// Returns the search results.
        /// </summary>
        public ResponseInfo Response => _response;
        private readonly ResponseInfo _response;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IResponse GetResponse()
        {
            return this.Response;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ListDependencies(Service service)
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
                InitializeSet();
                AddDependencies();
                FilterSet();
                PopulateResults(c);
            }
            Response.Success = true;
        }

        /// <summary>
        /// Holds every id reached so far; ids are handled as int during the walk and widened to
        /// long when stored.
        /// </summary>
        private HashSet<long> _set;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeSet()
        {
            _set = new HashSet<long>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddDependencies()
        {
            // Duplicate requested ids cost nothing extra, because ProcessId skips ids that are
            // already in the set.
            foreach (long id in Request.Objects)
            {
                ProcessId((int)id);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessId(int id)
        {
            // This visited check ends the recursion. With 10 depending on 20 and 20 depending on
            // 10, the walk from 10 adds 10 and then 20, and then stops because 10 is already
            // present.
            if (!_set.Contains(id))
            {
                AddDependencies(id);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddDependencies(int consumerId)
        {
            // The id is added before its dependencies are visited, so a cycle leading back to it
            // is cut off instead of recursing forever.
            _set.Add(consumerId);
            foreach (int id in GetDependencies(consumerId))
            {
                ProcessId(id);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<int> GetDependencies(int consumerId)
        {
            List<int> results = new List<int>();
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Dependency);
            // Each lookup opens its own solution connection, separate from the one Execute holds
            // open.
            using (IConnection c = _service.OpenSolution())
            {
                using (ICursor cursor = c.CreateCursor(tableId, 0, 0))
                {
                    cursor.Specs.AddFieldRange(1, 2);
                    // Selects Dependency rows whose field 1 is the consumer; field 2 of each such
                    // row is read as the dependency id.
                    cursor.Specs.AddEqualCondition(1, (Cell)new int?(consumerId));
                    cursor.Open();
                    while (cursor.Next())
                    {
                        int id = 0;
                        cursor.Read(2, out id);
                        results.Add(id);
                    }
                }
            }
            return results;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FilterSet()
        {
            // Removes all requested ids after the walk. If 10 and 20 are both requested and 10
            // depends on 20 and 30, only 30 is left.
            foreach (long id in Request.Objects)
            {
                _set.Remove((int)id);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PopulateResults(IConnection db)
        {
            // The order of rows in Response.Rows follows HashSet enumeration, not the order in
            // which objects were found.
            foreach (long id in _set)
            {
                SearchByName.ResultRow row = GetRow(db, (int)id);
                if (row != null)
                {
                    Response.Rows.Add(row);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private SearchByName.ResultRow GetRow(IConnection db, long objectId)
        {
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);
            int objectType = 0;
            string objectName = null, description = null, packageName = null;
            using (ICursor cursor = db.CreateCursor(tableId, 3, 0))
            {
                // The read positions below follow the order fields are added: 1 and 2 are id and
                // type, 3 is field 5, 4 is field 8, and 5 is the package name from the foreign
                // key.
                cursor.Specs.AddFieldRange(1, 2);
                cursor.Specs.AddField(5);
                cursor.Specs.AddField(8);
                cursor.Specs.AddEqualCondition(1, (Cell)new long?(objectId));
                // Joins the object's package through the ObjectPackage foreign key so the package
                // name comes back in the same row.
                cursor.Specs.BaseView.AddForeignKey(SolutionDbBuilder.ForeignKeys.ObjectPackage, 1)
                    .Fields.Add(2);
                cursor.Open();
                // The object must exist; the helper is given the invalid-ID message and the id to
                // use when no row is found.
                CommonTools.CursorNextRequired(cursor, "Invalid object ID={0}.", objectId);
                cursor.Read(2, out objectType);
                cursor.Read(3, out objectName);
                cursor.Read(4, out description);
                cursor.Read(5, out packageName);
                return new SearchByName.ResultRow
                {
                    ObjectId = objectId,
                    ObjectType = (Velvizo.Execution.Server.Front.UserObjectType)objectType,
                    PackageName = packageName,
                    ObjectName = objectName,
                    Description = description
                };
            }
        }

        /// <summary>
        /// Defines the actual results from the search.
        /// </summary>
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
        /// Defines variables for search operations.
        /// </summary>
        public class RequestInfo
        {
            public List<long> Objects
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return _objects;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                private set
                {
                    _objects = value;
                }
            }
            private List<long> _objects;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public RequestInfo()
            {
                _objects = new List<long>();
            }
        }
    }
}
