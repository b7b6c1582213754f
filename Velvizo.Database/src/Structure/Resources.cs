/*
 * Holds the validation message texts for database structure checks as compile-time constants,
 * covering fields, foreign keys, indexes, primary keys and tables. Texts containing {n}
 * placeholders are composite format strings, so the number of arguments passed must cover the
 * highest placeholder index. Texts without placeholders are complete sentences. Because they are
 * const, each value is copied into the code that references it at compile time, so changing a text
 * means rebuilding those callers.
 */
namespace Velvizo.Database.Structure
{
    /// <summary>
    /// Messages of the structure validation; the names tell their format arguments.
    /// </summary>
    internal static class Resources
    {
        internal const string QuickGuide = Identifiers.HelpText;
        /// <summary>
        /// Has no placeholders, so formatting it needs no arguments; the trailing spaces are part
        /// of the value.
        /// </summary>
        internal const string Index = "Index  ";
        internal const string FieldIdMissing_ = "The field {0} has no id.";
        internal const string InvalidFieldName_ = "The field name '{0}' is not valid.";
        /// <summary>
        /// The two placeholders are the name and the limit, e.g. arguments "CustomerName" and 30
        /// give "The field name 'CustomerName' is longer than 30 characters."
        /// </summary>
        internal const string FieldNameMaxLengthWarning_WarnMaxLngthNumber = "The field name '{0}' is longer than {1} characters.";
        internal const string MaxLengthNegative_ = "The field {0} has a negative length.";
        internal const string FloatMaxLenNegative_ = "The numeric field {0} needs a length greater than zero.";
        internal const string DecimalsNegative_ = "The field {0} has a negative number of decimals.";
        internal const string DecimalsNonZErrorMessage_ = "The field {0} is not numeric, so it cannot have decimals.";
        internal const string DecimalAutoNumberField_ = "The autonumber field {0} cannot have decimals.";
        internal const string AutoNumNotLongOmitDefault_ = "The autonumber field {0} must be numeric.";
        /// <summary>
        /// Ends with no period, so joining NamesCantRepeat after it reads as one sentence.
        /// </summary>
        internal const string DuplicateGroupname_ = "The name {0} is used twice";
        /// <summary>
        /// Starts with "; " and has no placeholders, so it only makes sense appended to another
        /// message.
        /// </summary>
        internal const string NamesCantRepeat = "; names can't repeat.";
        internal const string NoFieldsForeignKey_Name = "The table {0} has a foreign key {1} with no fields.";
        internal const string Forgot0orNegativeId_ForeignKeyTable = "The foreign key {0} of table {1} has no id.";
        internal const string ForeignKeyInvalid_Fmt = "The foreign key name '{0}' of table {1} is not valid.";
        internal const string ForeignKeyNameMaxLengthWarning_WarnMaxLenNr = "The foreign key name '{0}' is longer than {1} characters.";
        /// <summary>
        /// Takes three arguments: the foreign key, its table and the referenced table.
        /// </summary>
        internal const string ForeignKeyN_FieldTblT_MustHaveSameF_NrAsPrimaryKeyTableT_ = "The foreign key {0} of table {1} must have as many fields as the primary key of table {2}.";
        internal const string _ForeignKeyN_FieldTheFollowingFieldIdDoesNorExistInTheTable_ = "The foreign key {0} names a field that does not exist in table {1}.";
        internal const string _ForeignKeyNC_FieldIncludesFieldC_Twice = "The foreign key {0} includes the field {1} twice.";
        /// <summary>
        /// Takes five arguments in order; e.g. "FK1", "Orders", "CustomerId", "Id", "Customers"
        /// give "The foreign key FK1: the field Orders.CustomerId has another type than the field
        /// Id in table Customers."
        /// </summary>
        internal const string ForeignKeyN_FieldT_FieldC_TypeIsNotTheSameAField_InTableT = "The foreign key {0}: the field {1}.{2} has another type than the field {3} in table {4}.";
        internal const string NoTableForForeignKey = "The table that the foreign key refers to does not exist.";
        internal const string IndexFieldDoesntExist = "The index names a field that does not exist.";
        internal const string IndexIdZeroOrNegative = "The index has no id.";
        internal const string IndexNameInvalid = "The index name is not valid.";
        internal const string IndexNameMaxLengthWarning_WarnMaxLenNr = "The index name '{0}' is longer than {1} characters.";
        internal const string IndexDoesNotContainPositions = "The index has no fields.";
        internal const string PrimKeyPositionInvalid = "A primary key position names a field that does not exist.";
        internal const string PrimKeyFieldAllowsNull = "A primary key field allows null.";
        internal const string PrimKeyGreaterThanZeroPositions = "The primary key has no fields.";
        internal const string TablenameIsMissing = "The table has no name.";
        internal const string UnknownPackageN_Table_ = "The table {0} belongs to no known package.";
        internal const string OnlyOneAutoNumber = "A table can have only one autonumber field.";
        internal const string AutoNumNotInPrimKey = "The autonumber field must be the only field of the primary key.";
        /// <summary>
        /// The first placeholder is the table and the second is the item defined more than once.
        /// </summary>
        internal const string _TableHasDuplicateDefinitionsFor_ = "The table {0} has more than one definition for {1}.";
    }
}
