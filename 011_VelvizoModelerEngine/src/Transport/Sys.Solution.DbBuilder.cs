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
}
#endregion
}
