/*
 * Holds the English texts that describe the implicit impact steps, as composite format strings.
 * The numbered placeholders take each step's arguments in order, and the members differ only in
 * wording and in how many arguments they take.
 */
namespace Velvizo.Database.Impact
{
	/// <summary>
	/// Descriptions of the implicit impact steps; the names tell their format arguments.
	/// </summary>
	internal static class Resources
	{
		/// <summary>
		/// The create and drop package texts take one argument each and differ only in the verb.
		/// </summary>
		internal const string CodePackage1 = "Create package {0}";
		internal const string CodePackage2 = "Drop package {0}";
		internal const string _0Create = "{0}: create table";
		internal const string _0AddColumn1 = "{0}: add column {1}";
		internal const string _0AlterColumn1 = "{0}: alter column {1}";
		internal const string _0DropColumn1 = "{0}: drop column {1}";
		internal const string _0AddPrimaryKey = "{0}: add primary key";
		internal const string _0DropPrimaryKey = "{0}: drop primary key";
		internal const string _0AddIndex1 = "{0}: add index {1}";
		internal const string _0DropIndex1 = "{0}: drop index {1}";
		internal const string _0RenameIndexTo1 = "{0}: rename index {1} to {2}";
		internal const string _0AddForeignKey1 = "{0}: add foreign key {1}";
		internal const string Package0CopyLibrary1 = "Package {0}: copy library {1}";
		/// <summary>
		/// This is the one text here that names a compiled object, not a table or package.
		/// </summary>
		internal const string Delete0 = "Delete compiled object {0}";
	}
}
