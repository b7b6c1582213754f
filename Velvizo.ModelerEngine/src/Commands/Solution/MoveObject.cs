/*
 * Moves a solution object into a folder or a package, and moves all of its descendant objects with
 * it when the package changes. Validation works out the target package, checks that the object,
 * folder and package exist, and then applies one of two checks. For a move inside the same package
 * it checks that the target does not lie within the moved object. For a move between packages it
 * walks the whole subtree, checks each name in the target package and collects an impact list.
 * Execution then rewrites the root's package and folder, rewrites the package of every impacted
 * object, and recompiles them when the package changed. The package-id fields are set during
 * validation and read during execution, so ValidateRequest must run first.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Modules;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Transport;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.ModelerEngine.Commands.Solution
{
    public sealed class MoveObject : ICommand
    {
        private readonly Service _service;
        /// <summary>
        /// Package of the moved object as stored before the move, filled by ObjectIdExists.
        /// </summary>
        private long _currentPackageId;
        private long _targetPackageId;
        /// <summary>
        /// Ids of the objects whose package was rewritten, created fresh in ExecuteValidated and
        /// passed to the compiler.
        /// </summary>
        private HashSet<long> _affected;

        internal MoveObject(Service service)
        {
            _service = service;
        }

        public RequestInfo Request { get; } = new RequestInfo();

        public ResponseInfo Response { get; } = new ResponseInfo();

        public void Execute()
        {
            using (IConnection db = _service.OpenSolution())
            using (ITransaction tx = db.BeginTransaction())
            {
                // The update step reports no failure of its own, so Success is set as soon as it
                // returns.
                if (ValidateRequest(db, out IDictionary<long, string> impactList, out long? targetFolderId, out string error))
                {
                    ExecuteValidated(tx, impactList, targetFolderId);
                    Response.Success = true;
                    
                    tx.Commit();
                }
                else
                {
                    Response.Success = false;
                    Response.UserErrorMessage = error;
                    tx.Rollback();
                }
            } // Connection is automatically closed
        }

        private bool ValidateRequest(IConnection db, out IDictionary<long, string> impactList, out long? targetFolderId, out string errorMessage)
        {
            // Stays null unless the package changes, and UpdateChildren accepts a null list.
            impactList = null;

            // If the target folder has no row, this gives 0, and FolderValid then rejects the
            // request.
            _targetPackageId = GetTargetPackageId(db, Request.TargetType, Request.TargetId);

            if (Request.TargetType == ContainerType.Folder)
            {
                targetFolderId = Request.TargetId;
            }
            else
            {
                targetFolderId = null;
            }

            // Besides checking that the object exists, this fills _currentPackageId and the name
            // used for the clash checks.
            if (!ObjectIdExists(db, Request.ObjectId, out _currentPackageId, out string name))
            {
                errorMessage = Strings.MoveObjectIdDoesNotExist;
                return false;
            }

            if (!FolderValid(db))
            {
                errorMessage = Strings.InvalidFolderId;
                return false;
            }

            if (!PackageValid(db, _targetPackageId))
            {
                errorMessage = Strings.InvalidPackageId;
                return false;
            }

            // For example, moving folder 7 into folder 12, whose parent chain is 12, 9, 7, reaches
            // 7 and is refused.
            if (_currentPackageId == _targetPackageId && !MoveWithinPackageOk(db, targetFolderId))
            {
                errorMessage = Strings.MoveWouldCauseRecursion;
                return false;
            }

            if (_currentPackageId != _targetPackageId && !MoveBetweenPackagesOk(db, name, _targetPackageId, out impactList))
            {
                errorMessage = Strings.MoveImpactNameClashes;
                return false;
            }

            errorMessage = ""; // ok
            return true;
        }

        /// <summary>
        /// Gets the packageId of the container the object is moved into.
        /// </summary>
        private long GetTargetPackageId(IConnection db, ContainerType targetType, long targetId)
        {
            if (targetType == ContainerType.Folder)
            {
                return GetFolderPackageId(db, targetId);
            }
            else
            {
                // A package target is its own package, so its id is used directly.
                return Request.TargetId;
            }
        }

        /// <summary>
        /// Looks the folder up in the Object table, using column 1 as the id and column 3 as the
        /// package. Read(1) reads the first selected field, and 0 is returned when no row matches.
        /// </summary>
        private static long GetFolderPackageId(IConnection db, long folderId)
        {
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);

            long packageId = 0;

            using (ICursor c = db.CreateCursor(tableId, 0, 1))
            {
                c.Specs.AddField(3);
                c.Specs.AddEqualCondition(1, folderId);
                c.Open();
                if (c.Next())
                {
                    c.Read(1, out packageId);
                    return packageId;
                }

                return 0;
            }
        }

        /// <summary>
        /// Walks upward from the target folder, one parent per call. A null parent means the object
        /// is not an ancestor of the target; meeting ObjectId means the target lies inside the
        /// object.
        /// </summary>
        private bool MoveWithinPackageOk(IConnection db, long? targetFolder)
        {
            if (!targetFolder.HasValue)
            {
                return true;
            }

            // A folder cannot be moved within itself
            if (Request.ObjectId == targetFolder)
            {
                return false;
            }

            // Check recursions in parents
            long? objectFolder = GetObjectFolder(db, targetFolder.Value);
            return MoveWithinPackageOk(db, objectFolder);
        }

        /// <summary>
        /// Returns the parent folder (column 4) of an object, or null when the row is missing or
        /// the column is null.
        /// </summary>
        private long? GetObjectFolder(IConnection db, long objectId)
        {
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);
            long folderId = 0;
            using (ICursor c = db.CreateCursor(tableId, 0, 1))
            {
                c.Specs.AddField(4);
                c.Specs.AddEqualCondition(1, objectId);
                c.Open();
                if (c.Next() && !c.IsNull(1))
                {
                    c.Read(1, out folderId);
                    return folderId;
                }

                return null;
            }
        }

        /// <summary>
        /// The impact list ends up holding the root and every descendant, each with its name, in
        /// the order they were checked.
        /// </summary>
        private bool MoveBetweenPackagesOk(IConnection db, string name, long packageId, out IDictionary<long, string> impactList)
        {
            impactList = new Dictionary<long, string>();
            return MoveBetweenPackagesStep(db, Request.ObjectId, name, packageId, impactList);
        }

        /// <summary>
        /// Each object's name is checked in the target package, and a clash at any depth fails the
        /// whole move.
        /// </summary>
        private bool MoveBetweenPackagesStep(IConnection db, long objectId, string name, long packageId, IDictionary<long,string> impactList)
        {
            if (!CreateObjectRequest.NameAvailable(db, packageId, name))
            {
                return false;
            }

            return MoveChildrenOk(db, objectId, name, packageId, impactList);
        }

        private bool MoveChildrenOk(IConnection db, long objectId, string name, long packageId, IDictionary<long, string> impactList)
        {
            int childObjId = 0;
            string childName = null;

            // The object is recorded before its children are checked.
            impactList.Add(objectId, name);

            Stack<KeyValuePair<int, string>> stack = new Stack<KeyValuePair<int, string>>();
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);
            // All children are read into the stack first, so the recursive queries below run only
            // after this cursor has been disposed.
            using (ICursor c = db.CreateCursor(tableId, 0, 0))
            {
                // Get child objects
                c.Specs.AddField(1);
                c.Specs.AddField(5);
                c.Specs.AddEqualCondition(4, objectId);
                c.Open();

                while (c.Next())
                {
                    c.Read(1, out childObjId);
                    c.Read(2, out childName);

                    var pair = new KeyValuePair<int, string>(childObjId, childName);
                    stack.Push(pair);
                }
            }

            bool ok = true;
            // Stops at the first clash; children are checked in the reverse of the order they were
            // read.
            while (stack.Count > 0 && ok)
            {
                var pair = stack.Pop();
                ok = MoveBetweenPackagesStep(db, pair.Key, pair.Value, packageId, impactList);
            }

            return ok;
        }

        /// <summary>
        /// On a miss, this returns false with packageId 0 and an empty name.
        /// </summary>
        public static bool ObjectIdExists(IConnection db, long objectId, out long packageId, out string name)
        {
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);

            packageId = 0;
            name = "";

            using (ICursor c = db.CreateCursor(tableId, 0, 1))
            {
                c.Specs.AddField(3);
                c.Specs.AddField(5);
                c.Specs.AddEqualCondition(1, objectId);
                c.Open();
                if (c.Next())
                {
                    c.Read(1, out packageId);
                    c.Read(2, out name);
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Targets that are not folders have nothing to check here.
        /// </summary>
        private bool FolderValid(IConnection db)
        {
            if (Request.TargetType != ContainerType.Folder)
            {
                return true;
            }

            // Exists in solution data
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Folder);
            using (ICursor c = db.CreateCursor(tableId, 0, 1))
            {
                c.Specs.AddField(1);
                c.Specs.AddEqualCondition(1, Request.TargetId);
                c.Open();
                return c.Next();
            }
        }

        private bool PackageValid(IConnection db, long packageId)
        {
            // Exists in solution data
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Package);
            using (ICursor c = db.CreateCursor(tableId, 0, 1))
            {
                c.Specs.AddField(1);
                c.Specs.AddEqualCondition(1, packageId);
                c.Open();
                return c.Next();
            }
        }

        private void ExecuteValidated(ITransaction tx, IDictionary<long, string> impactList, long? folderId)
        {
            // Seeded with the root so it is compiled even when the impact list is null.
            _affected = new HashSet<long>() { Request.ObjectId };
            // The root gets both package and folder. When the target is a package, folderId is
            // null, so column 4 is cleared.
            UpdateRootObject(tx, _targetPackageId, folderId);
            // The impact list also contains the root, so its package is written a second time with
            // the same value; the HashSet keeps it only once.
            UpdateChildren(tx, impactList, _targetPackageId);
        }

        private void UpdateRootObject(ITransaction tx, long packageId, long? folderId)
        {
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);

            // Modify object record -- package
            Dictionary<int, Cell> values = new Dictionary<int, Cell>
            {
                { 1, Request.ObjectId },
                { 3, packageId        },
                { 4, folderId         }
            };

            ITable table = tx.GetTable(tableId);
            table.Editor.Update(values);
        }

        private void UpdateChildren(ITransaction tx, IDictionary<long, string> impactList, long packageId)
        {
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);
            ITable table = tx.GetTable(tableId);
            Dictionary<int, Cell> values = new Dictionary<int, Cell>();

            if (impactList != null)
            {
                foreach (KeyValuePair<long, string> item in impactList)
                {
                    // The one dictionary is reused, so it is cleared before each row.
                    values.Clear();
                    values.Add(1, item.Key);
                    values.Add(3, packageId);
                    table.Editor.Update(values);
                    _affected.Add(item.Key);
                }
            }

            RecompileIfNeeded(tx);
        }

        /// <summary>
        /// Runs only when the package changed. All affected objects go to a single CompilerBridge
        /// stamped with the transaction's current timestamp and are compiled within the same
        /// transaction.
        /// </summary>
        private void RecompileIfNeeded(ITransaction tx)
        {
            if (_currentPackageId != _targetPackageId)
            {
                CompilerBridge bridge = new CompilerBridge(tx.Parent.GetCurrentTimeStamp());

                foreach (long item in _affected)
                {
                    bridge.AddObject(item);
                }

                bridge.Compile(tx);
            }
        }

        public IResponse GetResponse() => Response;

        public class RequestInfo
        {
            public long ObjectId { get; set; }

            public ContainerType TargetType { get; set; }

            public long TargetId { get; set; }
        }

        public class ResponseInfo : IResponse
        {
            public bool Success { get; set; } = false;

            public string UserErrorMessage { get; set; }
        }
    }
}
