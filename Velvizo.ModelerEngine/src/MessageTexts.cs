/*
 * Holds fixed user-message texts and property names as string constants, grouped in small static
 * classes across several namespaces so each command area reaches its own set by a short name.
 * Texts with {0} or {1} are composite formats filled by string.Format, either directly or through
 * the one-argument FormatString extension; the others are shown as they stand. Only FormatString
 * and GetUserMessageFromCode compute anything, and neither keeps state.
 */
namespace Velvizo
{
    /// <summary>
    /// Property names of a site and user messages; the names tell the text and its format
    /// arguments. In namespace Velvizo so that both the ModelerEngine and the Standalone settings
    /// see it.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// As const fields, these values are copied into each use at compile time, so a changed
        /// text appears only in code that is built again.
        /// </summary>
        public const string DatabaseType = "Database type";
        public const string Host = "Host";
        public const string Instance = "Instance";
        public const string DatabaseName = "Database name";
        public const string Authentication = "Authentication";
        public const string MainForm = "Main form";
        public const string SoftwareUpdateCheckFailed = "The check for software updates failed.";

        /// <summary>
        /// Reached as Resources.Strings; inside Velvizo.ModelerEngine an unqualified Strings binds
        /// to the other Strings class declared there.
        /// </summary>
        internal static class Strings
        {
            public const string Msg_CouldNotFindDomain = "Could not find the domain {0}.";
            /// <summary>
            /// Takes two arguments, filling {0} and {1} in order, so it cannot go through the
            /// one-argument FormatString; Msg_CouldNotFindDomain needs only one.
            /// </summary>
            public const string Msg_DomainNotFound = "Domain {0}.{1} not found.";
            public const string Msg_TableNotFound = "Table {0}.{1} not found.";
        }

        internal static class ErrorMessages
        {
            public const string ObjectNotFound = "Object {0} not found.";
        }

        /// <summary>
        /// For example, code 42 gives "#42" and code -7 gives "#-7".
        /// </summary>
        internal static class Utilities
        {
            /// <summary>
            /// A message looked up by number: its text is hidden, so only a marker naming the
            /// number is returned.
            /// </summary>
            public static string GetUserMessageFromCode(int code) => "#" + code;
        }
    }
}

namespace Velvizo.ModelerEngine
{
    /// <summary>
    /// User messages of the solution commands.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// This text ends with a space, unlike the others, so text appended right after it stays
        /// separated.
        /// </summary>
        public const string CouldNotAcquireObjectLock = "Could not lock the object. ";
        public const string PackageNameInvalid = "The package name is not valid.";
        public const string PackageNameAlreadyUsed = "The package name is already used.";
        public const string MoveObjectIdDoesNotExist = "The object to move does not exist.";
        public const string InvalidFolderId = "The target folder is not valid.";
        public const string InvalidPackageId = "The target package is not valid.";
        public const string MoveWouldCauseRecursion = "The move would put a folder inside itself.";
        public const string MoveImpactNameClashes = "The target package already holds an object with the same name.";
        public const string PackageXNotFound = "Package {0} not found.";
        public const string CompiledModuleXNotFound = "Compiled module {0} not found.";

        /// <summary>
        /// For example, PackageXNotFound with "Sales" gives "Package Sales not found."; a format
        /// that holds {1} throws FormatException, and a null format throws ArgumentNullException.
        /// </summary>
        public static string FormatString(this string format, object arg0) => string.Format(format, arg0);
    }
}

namespace Velvizo.ModelerEngine.Solution
{
    internal static class Messages
    {
        /// <summary>
        /// Needs two format arguments, {0} and {1}; DevObjectLockedError is the version without
        /// them.
        /// </summary>
        public const string LockedDevObjectError = "The object is locked by {0} on {1}.";
        public const string DevObjectLockedError = "The object is locked by another user.";
        public const string ObjectNotFoundError = "The object was not found.";
        public const string InvalidObjectName = "The object name is not valid.";
        public const string DuplicateObjectName = "The package already holds an object with this name.";
    }
}

namespace Velvizo.ModelerEngine.Commands.Master
{
    internal static class L10nStrings
    {
        public const string SolutionInfo_NotFound = "The solution was not found.";
        public const string ErrorMessage_CannotDeleteSolutionWithEnvironments = "A solution that has environments cannot be deleted.";
        public const string ErrorMessage_UpdateCommand_MasterAdapterEmpty = "The master database name is empty.";
        public const string ErrorMessage_UpdateCommand_MasterAdapterNotValid = "The master database name is not valid.";
        public const string ErrorMessage_UpdateCommand_MasterAdapterAlreadyExists = "The master database already exists.";
        public const string ErrorMessage_UpdateCommand_DatabaseDoesNotExist = "The database does not exist.";
        public const string ErrorMessage_UpdateCommand_CannotReadAdapters = "The adapters of the master database cannot be read.";
    }
}

namespace Velvizo.ModelerEngine.Commands.Tables
{
    /// <summary>
    /// Shares its simple name with Resources.ErrorMessages; code in this namespace binds the
    /// unqualified name to this class first.
    /// </summary>
    internal static class ErrorMessages
    {
        public const string MODIFY_TABLE_USED_BY_FOREIGN_KEY = "The primary key cannot change: table {0} refers to this table through a foreign key.";
    }

    internal static class Res
    {
        /// <summary>
        /// Name of the id field a new table starts with.
        /// </summary>
        public const string strTableFieldsId = "Id";
    }
}

namespace Velvizo.ModelerEngine.Commands.Solution
{
    /// <summary>
    /// Mixes a view name with a message; CannotLocateModuleElement takes one argument for {0}.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// View name of an object's package, reached through the Object table's foreign key 1.
        /// </summary>
        public const string ObjectPackage_FK = "ObjectPackage";
        public const string CannotLocateModuleElement = "Cannot locate module {0}.";
    }
}

namespace Velvizo.ModelerEngine.Common
{
    internal static class CommonConstants
    {
        /// <summary>
        /// Kept as a one-character string rather than a char, so it fits string joining and
        /// concatenation without conversion.
        /// </summary>
        public const string DotSeparatorString = ".";
    }
}
