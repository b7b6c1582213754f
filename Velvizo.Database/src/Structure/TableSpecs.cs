using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.Database.Structure
{
    /// <summary>
    /// Provides a way to describe a database table so that it can be compared
    /// to a physical one in order to evaluate if it needs to be updated or
    /// not. It can also provide a way to describe a table to be created in
    /// case a physical one doesn't exist.
    /// </summary>
    [Serializable]
    sealed class TableSpecs : ITableSpecs
    {
        #region Private and Internal properties

        /// <summary>
        /// Fields, indexes and foreign keys are each keyed by their own Id, so the Add methods
        /// below can reject a second entry with the same Id.
        /// </summary>
        private readonly Dictionary<int, IFieldSpecs> _fields;
        private readonly Dictionary<int, IIndexSpecs> _indexes;
        private readonly Dictionary<int, IForeignKeySpecs> _constraints;

        #endregion
        #region Public properties

        /// <summary>
        /// Get :- Retrieves the primary key of this table.
        /// </summary>
        /// <remarks>
        /// There can only be one primary key for each table.
        /// </remarks>
        public IPrimaryKeySpecs PrimaryKey { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// Get :- The unique Id that identifies this table.
        /// Set :- Sets the table unique Id.
        /// </summary>
        public long Id { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// Get :- The name of this table.
        /// Set :- Sets the table name.
        /// </summary>
        public string Name { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// Get :- The package Id containing this table.
        /// Set :- Sets the table package Id.
        /// </summary>
        public long PackageId { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// Get :- The package name containing this table.
        /// Set :- Sets the table package name.
        /// </summary>
        public string PackageName { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// Get :- A concatenation of the package and table names.
        /// </summary>
        public string FullName { [MethodImpl(MethodImplOptions.NoInlining)]get { return PackageName + "." + Name; } }

        /// <summary>
        /// Gets an enumerator that goes through all the fields described
        /// on this table. (Read-Only)
        /// </summary>
        public IReadOnlyDictionary<int, IFieldSpecs> Fields { [MethodImpl(MethodImplOptions.NoInlining)]get { return _fields; } }

        /// <summary>
        /// Gets an enumerator that goes through all the indexes described
        /// on this table. (Read-Only)
        /// </summary>
        public IReadOnlyDictionary<int, IIndexSpecs> Indexes { [MethodImpl(MethodImplOptions.NoInlining)]get { return _indexes; } }

        /// <summary>
        /// Gets an enumerator that goes through all the constraints described
        /// on this table. (Read-Only)
        /// </summary>
        public IReadOnlyDictionary<int, IForeignKeySpecs> ForeignKeys { [MethodImpl(MethodImplOptions.NoInlining)]get { return _constraints; } }
        #endregion
        #region Public methods

        /// <summary>
        /// Get a copy of this table specs.
        /// </summary>
        /// <returns>The copy of this table specs.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ITableSpecs GetCopy()
        {
            // The copy is deep: every field, index and foreign key is copied through its own
            // GetCopy, so changing the copy leaves this instance untouched.
            TableSpecs copy = new TableSpecs(Id, Name, PackageId, PackageName);
            foreach (IFieldSpecs fieldSpecs in _fields.Values)
                copy._fields.Add(fieldSpecs.Id, fieldSpecs.GetCopy());
            foreach (IIndexSpecs indexSpecs in _indexes.Values)
                copy._indexes.Add(indexSpecs.Id, indexSpecs.GetCopy());
            foreach (IForeignKeySpecs constSpecs in _constraints.Values)
                copy._constraints.Add(constSpecs.Id, constSpecs.GetCopy());
            // PrimaryKey is dereferenced without a check, so assigning null to it makes GetCopy
            // throw; the constructor always starts it with an empty PrimaryKeySpecs.
            copy.PrimaryKey = this.PrimaryKey.GetCopy();
            return copy;
        }

        /// <summary>
        /// Creates a new instance of the `TableSpecs` class.
        /// </summary>
        /// <param name="tableId">
        /// Unique table Id.
        /// </param>
        /// <param name="tableName">
        /// Table name.
        /// </param>
        /// <param name="packageId">
        /// Package Id of the package that contains this table.
        /// Can be zero in exceptional cases.
        /// </param>
        /// <param name="packageName">
        /// Package name that contains this table.
        /// Can be empty in exceptional cases.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TableSpecs(long tableId, string tableName, long packageId, string packageName)
        {
            // The collections are created before anything else so that a newly built table has
            // empty, non-null dictionaries that the Add and Remove methods can use.
            _fields = new Dictionary<int, IFieldSpecs>();
            _indexes = new Dictionary<int, IIndexSpecs>();
            _constraints = new Dictionary<int, IForeignKeySpecs>();
            Id = tableId;
            Name = tableName;
            PackageId = packageId;
            PackageName = packageName;
            // Every table starts with an empty primary key rather than null, so GetCopy and
            // EqualPrimaryKey can call it straight away.
            PrimaryKey = new PrimaryKeySpecs();
        }

        /// <summary>
        /// Add a field specs to the table. You may not add two fields with the same Id.
        /// </summary>
        /// <param name="specs">
        /// The fields specs to add to the table.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddFieldSpecs(IFieldSpecs specs)
        {
            // Checked first so the caller gets this message instead of the generic duplicate-key
            // error from Dictionary.Add.
            if (_fields.ContainsKey(specs.Id))
                throw new ArgumentException("Duplicated field Id: ");
            _fields.Add(specs.Id, specs);
        }

        /// <summary>
        /// Removes an existing field from the table specification.
        /// </summary>
        /// <param name="fieldId">
        /// Id of the field to remove.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveFieldSpecs(int fieldId)
        {
            // Removing an Id that is not present does nothing and raises no error.
            _fields.Remove(fieldId);
        }

        /// <summary>
        /// Add a index specs to the table. You may not add two indexes with the same Id.
        /// </summary>
        /// <param name="specs">
        /// The index specs to add to the table.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddIndexSpecs(IIndexSpecs specs)
        {
            // Same duplicate rule as for fields, applied to index Ids.
            if (_indexes.ContainsKey(specs.Id))
                throw new ArgumentException("Duplicated index Id: ");
            _indexes.Add(specs.Id, specs);
        }

        /// <summary>
        /// Removes an existing index from the table specification.
        /// </summary>
        /// <param name="indexId">
        /// Id of the index to remove.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveIndexSpecs(int indexId)
        {
            // Removing an unknown index Id does nothing.
            _indexes.Remove(indexId);
        }

        /// <summary>
        /// Add a constraint specs to the table. You may not add two constraints with the same Id.
        /// </summary>
        /// <param name="specs">
        /// The constraint specs to add to the table.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddForeignKeySpecs(IForeignKeySpecs specs)
        {
            // Same duplicate rule as for fields, applied to foreign key Ids.
            if (_constraints.ContainsKey(specs.Id))
                throw new ArgumentException("Duplicated constraint Id: ");
            _constraints.Add(specs.Id, specs);
        }

        /// <summary>
        /// Removes an existing foreign key from the table specification.
        /// </summary>
        /// <param name="constId">
        /// Id of the constraint to remove.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveForeignKeySpecs(int constId)
        {
            // Removing an unknown foreign key Id does nothing.
            _constraints.Remove(constId);
        }

        /// <summary>
        /// Checks if another table specs has the same signature as this one. Two tables
        /// are said to have identical signatures if all of their fields and properties are
        /// identical.
        /// </summary>
        /// <returns>True if both specs are equal.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsEqualTo(ITableSpecs other)
        {
            // The cheap base comparison runs first, and each check short-circuits, so later
            // collection walks run only while the specs still match.
            return EqualBase(other)
                   && EqualFields(other)
                   && EqualPrimaryKey(other)
                   && EqualForeignKeys(other)
                   && EqualIndexes(other);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool EqualBase(ITableSpecs other)
        {
            // PackageName is not compared, so two specs that differ only in package name count as
            // equal.
            return Id == other.Id
                && Name == other.Name
                && PackageId == other.PackageId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool EqualFields(ITableSpecs other)
        {
            // With equal counts and every key of this table found in the other, both tables hold
            // the same key set, so the other side never needs a walk of its own.
            if (this.Fields.Count != other.Fields.Count)
                return false;
            foreach (KeyValuePair<int, IFieldSpecs> keyValuePair in this.Fields)
            {
                IFieldSpecs fieldSpecs;
                // Matching is by Id, never by position, so the order in which fields were added
                // does not matter.
                if (!other.Fields.TryGetValue(keyValuePair.Key, out fieldSpecs))
                    return false;
                if (!keyValuePair.Value.IsEqual(fieldSpecs))
                    return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool EqualPrimaryKey(ITableSpecs other)
        {
            return this.PrimaryKey.IsEqual(other.PrimaryKey);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool EqualForeignKeys(ITableSpecs other)
        {
            // Same count-then-lookup rule as EqualFields, applied to foreign keys.
            if (this.ForeignKeys.Count != other.ForeignKeys.Count)
                return false;
            foreach (KeyValuePair<int, IForeignKeySpecs> keyValuePair in this.ForeignKeys)
            {
                IForeignKeySpecs constSpecs;
                if (!other.ForeignKeys.TryGetValue(keyValuePair.Key, out constSpecs))
                    return false;
                if (!keyValuePair.Value.IsEqual(constSpecs))
                    return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool EqualIndexes(ITableSpecs other)
        {
            // Same count-then-lookup rule as EqualFields, applied to indexes.
            if (this.Indexes.Count != other.Indexes.Count)
                return false;
            foreach (KeyValuePair<int, IIndexSpecs> keyValuePair in this.Indexes)
            {
                IIndexSpecs indexSpecs;
                if (!other.Indexes.TryGetValue(keyValuePair.Key, out indexSpecs))
                    return false;
                if (!keyValuePair.Value.IsEqual(indexSpecs))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Checks if the table specification is valid.
        /// </summary>
        /// <param name="databaseSpecs">
        /// Optional database specification this table is part of.
        /// </param>
        /// <param name="errorMessage">
        /// The error message.
        /// </param>
        /// <returns>
        /// True if the table specification is valid.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsValid(IDatabaseSpecs databaseSpecs, out string errorMessage)
        {
            // databaseSpecs may be null when the table is checked on its own.
            return SpecsValidator.IsValid(this, databaseSpecs, out errorMessage);
        }

        /// <summary>
        /// Removes all foreign key definitions from the table specification.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearForeignKeys()
        {
            // Only foreign keys are cleared; fields, indexes and the primary key stay as they are.
            _constraints.Clear();
        }

        /// <summary>
        /// Retrieves the object defined in the format "TableSpecs: name"
        /// </summary>
        /// <returns>A string representation of this object.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return DatabaseSpecs.GetSpecsText("TableSpecs", Name);
        }
        #endregion
    }
}
