using System;
using System.Collections.Generic;
using System.Linq;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Modules
{
    /// <summary>
    /// Compares a list of updated Dependency records with the current set.
    /// Marks for insertion all new ones in the update and marks for deletion
    /// all old ones missing from the update.
    /// </summary>
    internal sealed class DependencyUpdater
    {
        #region Private Fields

        readonly long _objectId;
        readonly HashSet<long> _newDependencies;
        /// <summary>
        /// Null until RunUpdate reads it from the database.
        /// </summary>
        HashSet<long> _oldDependencies;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="objectId">The object whom all the dependencies belong to.</param>
        public DependencyUpdater
        (
        long objectId
        )
        {
            _newDependencies = new HashSet<long>();
            _objectId = objectId;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Assigns a dependency to this object
        /// </summary>
        /// <param name="consumedId">The id of the object in the database
        ///   to which this object has a dependency on for compilation.
        /// </param>
        public void RegisterDependency
        (
        long consumedId
        )
        {
            VerifyValidId(consumedId, "Consumer id must be stricly positive.");

            // The set already ignores duplicates; registering the same id twice stores it once.
            if (!_newDependencies.Contains(consumedId))
                _newDependencies.Add(consumedId);
        }

        /// <summary>
        /// Throws an ArgumentException if the id is not stricly positive.
        /// </summary>
        /// <param name="id">Id to test.</param>
        /// <param name="message">Message to produce in the exception.</param>
        internal static void VerifyValidId
        (
        long id,
        string message
        )
        {
            if (id <= 0) throw new ArgumentException(message);
        }

        /// <summary>
        /// Reads in the list of old dependencies, and deletes from the DB
        /// any ones missing from the new dependencies.  Missing records
        /// get added to the DB.
        /// </summary>
        /// <param name="tx">The DB transaction.</param>
        public void RunUpdate
        (
            ITransaction tx
        )
        {
            // Must run first, because both difference lists are computed against the stored set.
            ReadOldDependencies(tx);

            var insertList = CalculateInsertList();
            var deleteList = CalculateDeleteList();

            RunInsert(tx, insertList);
            RunDelete(tx, deleteList);
        }

        void ReadOldDependencies
        (
        ITransaction tx
        )
        {
            _oldDependencies = new HashSet<long>();
            var tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Dependency);

            int id;

            using (var cursor = tx.Parent.CreateCursor(tableId, 0, 0))
            {
                // Field 2, the consumed id, is the only field requested, so it is read back as
                // column 1 of the result.
                cursor.Specs.AddField(2);

                cursor.Specs.AddEqualCondition(1, _objectId);

                cursor.Open();

                while (cursor.Next())
                {
                    // The value is read into an int before it is widened into the long set.
                    cursor.Read(1, out id);
                    _oldDependencies.Add(id);
                }
            }
        }

        HashSet<int> CalculateInsertList()
        {
            return CalculateInFirstButNotSecond(_newDependencies, _oldDependencies);
        }

        HashSet<int> CalculateDeleteList()
        {
            return CalculateInFirstButNotSecond(_oldDependencies, _newDependencies);
        }

        /// <summary>
        /// Returns items of listA that are not in listB. The ids are narrowed to int, so an id
        /// above int.MaxValue wraps to a different value both in the lookup and in the result.
        /// Example: new {3, 7}, old {7, 9} gives insert {3} and delete {9}.
        /// </summary>
        HashSet<int> CalculateInFirstButNotSecond
        (
        HashSet<long> listA,
        HashSet<long> listB
        )
        {
            var rtn = new HashSet<int>();

            foreach (var _x in listA)
            {
                var x = (int)_x;
                if (!listB.Contains(x)) rtn.Add(x);
            }

            return rtn;
        }

        void RunInsert
        (
        ITransaction tx,
        HashSet<int> list
        )
        {
            foreach (var id in list)
                Insert(tx, id);
        }

        void Insert
        (
        ITransaction tx,
        int consumedId
        )
        {
            var values = new Dictionary<int, Extensibility.Operation.Cell>
            {
                { 1, _objectId },
                { 2, consumedId }
            };

            var tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Dependency);

            var table = tx.GetTable(tableId);

            long id;
            // The generated row id is not used; the pair of object id and consumed id identifies
            // the row.
            table.Editor.Insert(values, out id);
        }

        void RunDelete
        (
        ITransaction tx,
        HashSet<int> list
        )
        {
            foreach (var id in list)
                Delete(tx, id);
        }

        void Delete
        (
        ITransaction tx,
        int consumedId
        )
        {
            var values = new Dictionary<int, Extensibility.Operation.Cell>
            {
                { 1, _objectId },
                { 2, consumedId }
            };

            var tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Dependency);

            var table = tx.GetTable(tableId);
            // The delete uses the object id and consumed id pair as its match values.
            table.Editor.Delete(values);
        }

        #endregion
    }
}
