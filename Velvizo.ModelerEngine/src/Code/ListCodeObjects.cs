/*
 * Lists the solution documents that are not open, split into those with ids below the current
 * document's id and those above it. GetObjectsSolution queries the Object table only when the
 * scope is the entire solution or the current package; any other scope returns two empty lists.
 * Each matching row is skipped if its id is in the open set, and otherwise placed in Lower or
 * Upper. Both lists are sorted by id once all rows are read.
 */
using Velvizo.Execution.Server.Front;
using Velvizo.ModelerEngine.Transport;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;

namespace Velvizo.ModelerEngine.Code
{
    using System;
    using System.Collections.Generic;

    internal sealed class ListCodeObjects
    {
        private readonly Parameters _parameters;

        public ListCodeObjects(Parameters parameters)
        {
            _parameters = parameters;
        }

        /// <summary>
        /// openDocs is checked for every returned row, so it must be non-null whenever the query
        /// yields rows.
        /// </summary>
        public DocumentBucket GetObjectsSolution(IConnection db, HashSet<long> openDocs)
        {
            // Both lists start empty, so callers get non-null lists even when the scope skips
            // loading.
            var result = new DocumentBucket { Lower = new List<DocumentPreview>(), Upper = new List<DocumentPreview>() };

            if (ScopeIncludesClosed())
            {
                LoadClosedObjects(db, openDocs, result);
            }

            return result;
        }

        public sealed class Parameters
        {
            public CodeSearchScope Scope { get; set; }
            public long CurrentPackageId { get; set; }
            public long CurrentDocumentId { get; set; }
        }

        #region Data retrieval

        private void LoadClosedObjects(IConnection db, HashSet<long> openDocs, DocumentBucket bucket)
        {
            var tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);

            using (var cursor = db.CreateCursor(tableId, indexId: 1, maxRows: 0))
            {
                PrepareCursor(cursor);

                while (cursor.Next())
                {
                    CollectRecord(cursor, openDocs, bucket);
                }
            }

            // Sorting uses DocumentPreview.CompareTo, so each list ends in ascending id order
            // whatever order the cursor returned the rows in.
            bucket.Lower.Sort();
            bucket.Upper.Sort();
        }

        private bool ScopeIncludesClosed()
        {
            return _parameters.Scope == CodeSearchScope.EntireSolution || _parameters.Scope == CodeSearchScope.CurrentPackage;
        }

        private void PrepareCursor(ICursor cursor)
        {
            cursor.Specs.AddFieldRange(1, 2);

            // The package filter applies only to CurrentPackage; EntireSolution reads objects from
            // every package.
            if (_parameters.Scope == CodeSearchScope.CurrentPackage)
            {
                cursor.Specs.AddEqualCondition(3, _parameters.CurrentPackageId);
            }

            //We filter out document types we dont care about. We want forms, classes, xml docs and reports
            cursor.Specs.AddCondition(2, CursorConditionOperator.EqualOrHigher, (int)UserObjectType.Module);
            // This range relies on the numeric order of UserObjectType: any type from Module
            // through Form passes, and the next condition then excludes Style.
            cursor.Specs.AddCondition(2, CursorConditionOperator.LowerOrEqual, (int)UserObjectType.Form);
            cursor.Specs.AddCondition(2, CursorConditionOperator.Different, (int)UserObjectType.Style);

            cursor.Open();
        }

        private void CollectRecord(ICursor cursor, HashSet<long> openDocs, DocumentBucket bucket)
        {
            long id = default(long);
            cursor.Read(1, out id);

            int type = default(int);
            cursor.Read(2, out type);

            if (!openDocs.Contains(id))
            {
                CollectDocument(bucket, id, type);
            }
        }

        #endregion Data retrieval

        private void CollectDocument(DocumentBucket bucket, long id, int type)
        {
            var doc = new DocumentPreview { Id = id, Type = (UserObjectType) type };

            // A row whose id equals CurrentDocumentId falls into neither branch and is dropped.
            // For example, with current id 10, ids 4, 10 and 15 give Lower [4] and Upper [15].
            if (id < _parameters.CurrentDocumentId)
            {
                bucket.Lower.Add(doc);
            }
            else if (id > _parameters.CurrentDocumentId)
            {
                bucket.Upper.Add(doc);
            }
        }

        public sealed class DocumentPreview : IComparable<DocumentPreview>
        {
            public long Id { get; set; }
            public UserObjectType Type { get; set; }

            /// <summary>
            /// Orders by Id only, so Type plays no part; a null other would throw.
            /// </summary>
            public int CompareTo(DocumentPreview other)
            {
                return Id.CompareTo(other.Id);
            }
        }

        public sealed class DocumentBucket
        {
            public List<DocumentPreview> Lower { get; set; }
            public List<DocumentPreview> Upper { get; set; }
        }
    }
}
