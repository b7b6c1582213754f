using Velvizo.Extensibility.Operation;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Compiling.Deployment.Database
{
    /// <summary>
    /// Represents the compiled metadata for a table.
    /// </summary>
    [Serializable()]
    public sealed class CompiledTable
    {
        /// <summary>
        /// Gets or sets the unique identifier of the table.
        /// </summary>
        public long Id { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Gets or sets the name of the table.
        /// </summary>
        public string Name { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Gets or sets the primary key of the table.
        /// </summary>
        public CompiledPrimaryKey PrimaryKey { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }


        /// <summary>
        /// Gets the columns of the table.
        /// </summary>
        readonly Dictionary<string, CompiledField> _fields;


        /// <summary>
        /// Gets the indexes of the table.
        /// </summary>
        readonly Dictionary<string, int> _indexes;


        /// <summary>
        /// Gets the relations of the table.
        /// </summary>
        readonly Dictionary<string, CompiledForeignKey> _foreignKeys;


        /// <summary>
        /// Adds the column to the table.
        /// </summary>
        /// <param name="name">The name of the field.</param>
        /// <param name="id">The identifier of the field.</param>
        /// <param name="autoNumber">Indicates whether the fields is an autonumber.</param>
        /// <param name="autoStart">The autonumber first value.</param>
        /// <param name="dataType">The data type of the field.</param>
        /// <param name="maxLen">The maximum length of the field.</param>
        [MethodImpl(MethodImplOptions.NoInlining)] public void RegisterField(string name, int id, bool autoNumber, int autoStart, DBDataTypes dataType, int maxLen)
        {
            var Obj = new CompiledField() { Id = id, Autonumber = autoNumber, AutoStart = autoStart, DataType = dataType, MaxLen = maxLen };

            // Dictionary.Add throws ArgumentException on a name already registered and
            // ArgumentNullException on a null name, so each field name can be registered only
            // once.
            _fields.Add(name, Obj);
        }
        /// <summary>
        /// Registers a field as a position in the primary key.
        /// </summary>
        /// <param name="fieldId">The identifier of the field.</param>
        [MethodImpl(MethodImplOptions.NoInlining)] public void RegisterPrimaryKeyPosition(int fieldId)
        {
            // The primary key stores field identifiers rather than names, in the order this method
            // is called.
            PrimaryKey.RegisterPosition(fieldId);
        }
        /// <summary>
        /// Registers an index.
        /// </summary>
        /// <param name="indexName">The name of the index.</param>
        /// <param name="indexId">The identifier of the index.</param>
        [MethodImpl(MethodImplOptions.NoInlining)] public void RegisterIndex(int indexId, string indexName)
        {
            // Index names are the keys and the identifier is the value; a repeated or null name
            // throws as Dictionary.Add does.
            _indexes.Add(indexName, indexId);
        }
        /// <summary>
        /// Registers a foreign key.
        /// </summary>
        /// <param name="name">The name of the foreign key.</param>
        /// <param name="id">The identifier of the foreign key.</param>
        /// <param name="foreignTableId">The foreign table.</param>
        [MethodImpl(MethodImplOptions.NoInlining)] public void RegisterForeignKey(string name, int id, long foreignTableId)
        {
            var Obj = new CompiledForeignKey() { ForeignKeyId = id, ForeignTableId = foreignTableId };

            // A second foreign key with the same name throws instead of replacing the first, so
            // each relation name stays unique per table.
            _foreignKeys.Add(name, Obj);
        }

        /// <summary>
        /// Gets a field.
        /// </summary>
        /// <param name="fieldName">The name of the field.</param>
        /// <param name="field">The metadata of the field.</param>
        [MethodImpl(MethodImplOptions.NoInlining)] public bool TryGetField(string fieldName, out CompiledField field)
        {
            // Lookups use the dictionary's default comparer, so field names are case-sensitive; a
            // missing name returns false with field set to null.
            return _fields.TryGetValue(fieldName, out field);
        }
        /// <summary>
        /// Gets an index.
        /// </summary>
        /// <param name="name">The name of the index.</param>
        /// <param name="indexId">The identifier of the index.</param>
        [MethodImpl(MethodImplOptions.NoInlining)] public bool TryGetIndex(string name, out int indexId)
        {
            // A missing index name returns false and sets indexId to zero, which cannot be told
            // apart from a real index identified as zero without the return value.
            return _indexes.TryGetValue(name, out indexId);
        }
        /// <summary>
        /// Gets a relation.
        /// </summary>
        /// <param name="name">The name of the foreign key.</param>
        /// <param name="foreignKey">The foreign key.</param>
        [MethodImpl(MethodImplOptions.NoInlining)] public bool TryGetForeignKey(string name, out CompiledForeignKey foreignKey)
        {
            // A missing name returns false with foreignKey set to null.
            return _foreignKeys.TryGetValue(name, out foreignKey);
        }


        /// <summary>
        /// Creates a new, empty table.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public CompiledTable()
        {
            // The primary key is created here and its setter is private, so every table always has
            // a key object, possibly with no positions.
            PrimaryKey = new CompiledPrimaryKey();

            // All three lookups start empty and are readonly, so they are filled only through the
            // Register methods.
            _fields = new Dictionary<string, CompiledField>();
            _indexes = new Dictionary<string, int>();
            _foreignKeys = new Dictionary<string, CompiledForeignKey>();
        }
    }
}
