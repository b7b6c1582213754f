using System;
using System.Runtime.CompilerServices;
using Velvizo;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using Velvizo.Database;
namespace Velvizo.ModelerEngine.Transport
{
#region Solution
sealed partial class SolutionDbBuilder : IModelSpecsBuilder
{	public const int SolutionPackageId = 1;
	/// <summary>
	/// Every table below is registered under this package id, and ModelPackage adds it before any
	/// table so the tables have a package to belong to.
	/// </summary>
	public const string SolutionPackageName = "Model";
	// Max lenghts
	public const int MaxLenId = 8;
	public const int MaxLenName = 30;
	public const int MaxLenNbr = 4;
	public const int MaxLenDescription = 100;

	private readonly IDatabaseSpecsBuilder _builder;

	public IDatabaseSpecs Specs
	{	[MethodImpl(MethodImplOptions.NoInlining)]
		get { return _builder.Specs; }
	}

	public enum EventType
	{	LastCompile = 1
	}

	/// <summary>
	/// The values are the table ids passed to the builder and used as foreign key targets, so
	/// renumbering one changes the stored layout and every reference to it.
	/// </summary>
	public enum TablesEnum
	{	Package = 1001,
		Object = 1002,
		Folder = 1003,
		FieldDefinition = 1004,
		CategoryValue = 1005,
		Domain = 1006,
		Table = 1011,
		Field = 1012,
		PrimaryKeyPosition = 1013,
		Index = 1014,
		IndexPosition = 1015,
		ForeignKey = 1016,
		ForeignKeyPosition = 1017,
		Module = 1111,
		Compiled = 1112,
		Dependency = 1113,
		Style = 1211,
		Form = 1311,
		FormStyle = 1312,
		FormLink = 1313,
		ImageLib = 1411,
		ImageItem = 1412,
		Link = 1511,
		LinkValue = 1512,
		Event = 2001,
		DroppedObject = 2002,
		User = 2101,
		Preference = 2102
	}

	/// <summary>
	/// Field numbers of the Object table as Object() declares them: 1 Id, 2 Category (the object
	/// type), 3 ContainerId (the package, foreign key 1), 4 LinkedId (the folder, foreign key 2),
	/// 5 Name, 6 CreatedIn, 7 ModifiedIn, 8 Description and 9 Owner, which holds the name in upper
	/// case (see UpdateObjectRequest).
	/// </summary>
	public static class ObjectFields
	{	public const int ObjectId = 1, Type = 2, ObjectType = 2, Package = 3, PackageId = 3, FolderId = 4,
			Name = 5, CreateTime = 6, ModifyTime = 7, Description = 8, USName = 9;
	}

	/// <summary>
	/// Package(): 1 Id, 2 Name.
	/// </summary>
	public static class PackageFields
	{	public const int PackageId = 1, PackageName = 2;
	}

	/// <summary>
	/// Table(): 1 ObjectId, the table's own object id.
	/// </summary>
	public static class TableFields
	{	public const int TableId = 1;
	}

	/// <summary>
	/// Style(): 1 ObjectId.
	/// </summary>
	public static class StyleFields
	{	public const int ObjectId = 1;
	}

	/// <summary>
	/// Indexes of the Object table: 0 is the primary key; Object() declares index 3, Name, over
	/// ContainerId and Name.
	/// </summary>
	public static class IndexesEnum
	{	public const int Default = 0, ObjectLocator = 3;
	}

	/// <summary>
	/// Names given to the views of a cursor's joins.
	/// </summary>
	public enum ViewsEnum
	{	ObjectPackage,
		ObjectFolder,
		FolderPackage,
		BinaryObject
	}

	/// <summary>
	/// View name of the join through the Object table's foreign key 1, to Package.
	/// </summary>
	public static class ForeignKeys
	{	public const string ObjectPackage = nameof(ViewsEnum.ObjectPackage);
	}
}

/// <summary>
/// Fields of the Compiled table as Compiled() declares them: 1 ObjectId and 2 TimeStamp; fields 4
/// and 5, declared LastSource and LastRelease, hold the error and main flags (see CompileRecord).
/// </summary>
enum SolutionCompiledTable
{	Id = 1,
	DateModified = 2,
	HasErrors = 4,
	Main = 5
}

/// <summary>
/// Dependency(): 1 ModuleId, the dependent object, and 2 DependentId, the object it depends on.
/// </summary>
enum SolutionDependencyTable
{	CompileId = 1,
	DependsCompileId = 2
}

/// <summary>
/// View names of the joins a cursor makes through a table's foreign keys.
/// </summary>
static class ApiKeys
{	public static class FieldTable
	{	public const string TableId = "FieldTable";
	}
	public static class TableTable
	{	public const string PackageId = "TableObject";
	}
	public static class DomainTable
	{	public const string ObjectId = "DomainObject";
	}
}

static class FKFieldField
{	public const string DomainFieldField = "FieldField";
}

static class FKDomainFieldObject
{	public const string Name = "DomainFieldObject";
}

static class FKObjectPackage
{	public const string Name = "ObjectPackage";
}

static class FKPackagePackage
{	public const string Name = "PackagePackage";
}

static class FKDomainFieldFieldDefinition
{	public const string Name = "DomainFieldFieldDefinition";
}
#endregion
}
