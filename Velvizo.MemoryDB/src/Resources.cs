/*
 * Message texts of the storage engine and of its structure commands; those with {0} and {1} are
 * composite formats for string.Format, and the rest are used as they stand.
 */
namespace Velvizo.MemoryDB
{
    /// <summary>
    /// Messages of the storage engine.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// {0} takes the index, e.g. with IX1 this reads "The unique index IX1 does not allow
        /// duplicate values."
        /// </summary>
        internal const string DataIndexViolateUniqueConstraint = "The unique index {0} does not allow duplicate values.";
        internal const string DataIndexDropFieldIndexInUse = "The field cannot be dropped because an index uses it.";
        /// <summary>
        /// {0} takes the table and {1} the index id, in that order.
        /// </summary>
        internal const string DataIndexCreateTableAlreadyExist = "Table {0} already has an index with id {1}.";
        internal const string DataIndexIndexNotFound = "Index not found.";
        internal const string DataForeignKeyForeignNotFound = "Foreign key {0}: the referenced record does not exist.";
        internal const string DataForeignKeyDropFieldForeignKeyInUse = "The field cannot be dropped because a foreign key uses it.";
        internal const string DataForeignKeyCreateTableAlreadyExist = "Table {0} already has a foreign key with id {1}.";
        internal const string DataForeignKeyCreateForeignNotFound = "Existing records reference records that do not exist in the foreign table.";
    }

    /// <summary>
    /// Messages of the structure commands.
    /// </summary>
    internal static class Operations
    {
        internal const string ParentNotFound = "The table or its package was not found.";
        internal const string PackageNotFound = "Package not found.";
        internal const string RecordNotFound = "Record not found.";
    }
}

namespace Velvizo.MemoryDB.Properties
{
    /// <summary>
    /// TEMP sits in Velvizo.MemoryDB.Properties, so code outside that namespace must import it or
    /// qualify the name.
    /// </summary>
    internal static class TEMP
    {
        internal const string CantRollbackNoPackage = "Cannot roll back: the package does not exist.";
    }
}
