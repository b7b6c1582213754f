/*
 * Declares the schema of the solution model database by feeding tables, fields, primary keys,
 * foreign keys and indexes into one IDatabaseSpecsBuilder. GetSpecs makes a new SolutionDbBuilder,
 * whose constructor gets the builder from StructureFactory, runs Build and returns the Specs
 * gathered. Build clears the builder, adds the model package, then calls one method per table in a
 * fixed order. Each method identifies its table by its TablesEnum value cast to int and adds
 * fields numbered from 1. It then adds its primary key, foreign keys and indexes, which all refer
 * to fields by those numbers and to other tables by their enum numbers.
 */
using System;
using System.Runtime.CompilerServices;
using Velvizo;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using Velvizo.Database;
namespace Velvizo.ModelerEngine.Transport
{
#region Solution
partial class SolutionDbBuilder : IModelSpecsBuilder
{
	/// <summary>
	/// Returns the enum value as the numeric table id, the same number each table method passes to
	/// AddTable; for example TablesEnum.Field gives 1012 and TablesEnum.Package gives 1001.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)] public static int GetTableId(TablesEnum table) { return (int)table; }


	/// <summary>
	/// Builds the whole schema on a new instance each call, so calls share no builder state; the
	/// result is what the instance's Specs property exposes after Build, read from the same
	/// _builder that Build filled.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static IDatabaseSpecs GetSpecs()
	{	var modelBuilder = new SolutionDbBuilder();
		modelBuilder.Build();
		return modelBuilder.Specs;
	}

	/// <summary>
	/// Clear runs first, before any package or table is added. ModelPackage comes before every
	/// table because each AddTable call names SolutionPackageId as its package. Every AddForeignKey
	/// call names a table whose method has already run, with one exception: Object's second foreign
	/// key names Folder, which Folder() adds on the next call. When reordering, check which tables
	/// each method's AddForeignKey calls name.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Build()
	{	_builder.Clear();
		ModelPackage();
		Package();
		Object();
		Folder();
		FieldDefinition();
		CategoryValue();
		Domain();
		Table();
		Field();
		PrimaryKeyPosition();
		Index();
		IndexPosition();
		ForeignKey();
		ForeignKeyPosition();
		Module();
		Compiled();
		Dependency();
		Events();
		DroppedObjects();
		Style();
		Form();
		FormStyle();
		ImageLib();
		ImageItem();
		Users();
		Preferences();
	}

	/// <summary>
	/// Registers the single package, id SolutionPackageId (1) with the name SolutionPackageName,
	/// which every table below joins through AddTable's last argument.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void ModelPackage()
	{	int mt = SolutionPackageId;
		_builder.AddPackage(mt, SolutionPackageName);
	}

	/// <summary>
	/// Declares Package, 1001. pos carries each field's number into AddField, while the primary
	/// key, index and foreign key calls below take field numbers as literals.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void Package()
	{	int mt = (int) TablesEnum.Package, pos = 0;
		_builder.AddTable(mt, "Package", SolutionPackageId);
		// 1, Id
		pos = 1;
		// Only the Id fields of Package, Object, FieldDefinition and User pass the two extra
		// arguments true and 1001; every other field stops at the seventh argument.
		_builder.AddField(mt, pos, "Id", DBDataTypes.DBTypeNumeric, MaxLenId, 0, false, true, 1001);
		// 2, Name
		pos = 2;
		_builder.AddField(mt, pos, "Name", DBDataTypes.DBTypeString, MaxLenName, 0, false);
		// 3, Description
		pos = 3;
		_builder.AddField(mt, pos, "Description", DBDataTypes.DBTypeString, MaxLenDescription, 0, false);
		// 4, Primary Module
		pos = 4;
		_builder.AddField(mt, pos, "PrimaryModule", DBDataTypes.DBTypeInstant, 0, 0, false);
		// Primary key
		pos = 0;
		pos = 1;
		// The primary key is field 1, Id; the pos assignments before this call do not feed into
		// it.
		_builder.AddPrimaryKeyPosition(mt, 1);
		// Indexes
		int ix;
		// Name
		ix = 1;
		// Index 1, Name, covers field 2 only. AddIndex's fourth argument is true here and for the
		// Name indexes of Object, ImageItem and User, and false for every other index in this
		// file.
		_builder.AddIndex(mt, ix, "Name", true);
		pos = 1;
		_builder.AddIndexPosition(mt, ix, 2, false);
		// PrimaryModuleFk
		ix = 2;
		_builder.AddIndex(mt, ix, "PrimaryModuleFk", false);
		pos = 1;
		// Index 2 covers field 4, PrimaryModule, with the position flag true; that flag is also
		// true for the TimeStamp, LastSource and LastRelease positions in Compiled and
		// DroppedObject, and false for every Name and Owner position.
		_builder.AddIndexPosition(mt, ix, 4, true);
	}

	/// <summary>
	/// Declares Object, 1002. Folder, Domain, Table, Module, Compiled, Style, Form and ImageLib
	/// each point at it through a foreign key on their own field 1. Its fields 1, 3 and 4 are
	/// numeric with length 8, the same size as those object id fields.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void Object()
	{	int mt = (int) TablesEnum.Object, pos = 0;
		_builder.AddTable(mt, "Object", SolutionPackageId);
		// 1, Id
		pos = 1;
		_builder.AddField(mt, pos, "Id", DBDataTypes.DBTypeNumeric, 8, 0, false, true, 1001);
		// 2, Category
		pos = 2;
		_builder.AddField(mt, pos, "Category", DBDataTypes.DBTypeNumeric, 2, 0, false);
		// 3, ContainerId
		pos = 3;
		_builder.AddField(mt, pos, "ContainerId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// 4, LinkedId
		pos = 4;
		// LinkedId is the only field of this table passing true as the seventh argument;
		// ContainerId, used by foreign key 1, passes false.
		_builder.AddField(mt, pos, "LinkedId", DBDataTypes.DBTypeNumeric, 8, 0, true);
		// 5, Name
		pos = 5;
		_builder.AddField(mt, pos, "Name", DBDataTypes.DBTypeString, MaxLenName, 0, false);
		// 6, CreatedIn
		pos = 6;
		_builder.AddField(mt, pos, "CreatedIn", DBDataTypes.DBTypeInstant, 0, 0, false);
		// 7, ModifiedIn
		pos = 7;
		_builder.AddField(mt, pos, "ModifiedIn", DBDataTypes.DBTypeInstant, 0, 0, false);
		// 8, Description
		pos = 8;
		_builder.AddField(mt, pos, "Description", DBDataTypes.DBTypeString, MaxLenDescription, 0, false);
		// 9, Owner
		pos = 9;
		_builder.AddField(mt, pos, "Owner", DBDataTypes.DBTypeString, MaxLenName, 0, false);
		// Primary key
		pos = 0;
		pos = 1;
		_builder.AddPrimaryKeyPosition(mt, 1);

		// Foreign keys
		int fk = 0;
		// CreatedInFk
		fk = 1;
		var tbl = (int) TablesEnum.Package;
		// Foreign key 1 ties field 3, ContainerId, to Package (1001), and IndexForeignKey gives it
		// index number 1.
		_builder.AddForeignKey(mt, fk, "Package", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 3);
		_builder.IndexForeignKey(mt, fk, "CreatedInFk", 1);
		// ModifiedInFk
		fk = 2;
		// Foreign key 2 ties field 4, LinkedId, to Folder (1003). Build calls Folder() after this
		// method, so at this point the referenced table has not yet been added to the builder.
		tbl = (int) TablesEnum.Folder;
		_builder.AddForeignKey(mt, fk, "Folder", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 4);
		_builder.IndexForeignKey(mt, fk, "ModifiedInFk", 2);

		// Indexes
		int ix;
		// Name
		ix = 3;
		// Explicit index numbers start at 3 because the two IndexForeignKey calls above used 1 and
		// 2. Index 3 lists field 3, ContainerId, before field 5, Name. IndexesEnum.ObjectLocator
		// refers to this index by the number 3, so renumbering it breaks that constant.
		_builder.AddIndex(mt, ix, "Name", true);
		pos = 1;
		_builder.AddIndexPosition(mt, ix, 3, false);
		pos = 2;
		_builder.AddIndexPosition(mt, ix, 5, false);
		// Owner
		ix = 4;
		_builder.AddIndex(mt, ix, "Owner", false);
		pos = 1;
		_builder.AddIndexPosition(mt, ix, 9, false);
	}

	/// <summary>
	/// Declares Folder, 1003. Its only field, ObjectId, is both its primary key and its foreign key
	/// 1 into Object, so each folder row shares its id with an Object row.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void Folder()
	{	int mt = (int) TablesEnum.Folder, pos = 0;
		_builder.AddTable(mt, "Folder", SolutionPackageId);
		// 1, ObjectId
		pos = 1;
		_builder.AddField(mt, pos, "ObjectId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// Primary key
		pos = 0;
		pos = 1;
		_builder.AddPrimaryKeyPosition(mt, 1);

		// Foreign keys
		int fk = 0;
		// IdFk
		fk = 1;
		var tbl = (int) TablesEnum.Object;
		_builder.AddForeignKey(mt, fk, "Object", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 1);
		_builder.IndexForeignKey(mt, fk, "IdFk", 1);
	}

	/// <summary>
	/// Declares FieldDefinition, 1004, keyed by Id alone. It has no foreign keys of its own, and
	/// CategoryValue, Domain and Field all refer to it. Value is numeric with length 0.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void FieldDefinition()
	{	int mt = (int) TablesEnum.FieldDefinition, pos = 0;
		_builder.AddTable(mt, "FieldDefinition", SolutionPackageId);
		// 1, Id
		pos = 1;
		_builder.AddField(mt, pos, "Id", DBDataTypes.DBTypeNumeric, 8, 0, false, true, 1001);
		// 2, Type
		pos = 2;
		_builder.AddField(mt, pos, "Type", DBDataTypes.DBTypeNumeric, 2, 0, false);
		// 3, Method
		pos = 3;
		_builder.AddField(mt, pos, "Method", DBDataTypes.DBTypeNumeric, 2, 0, false);
		// 4, Subtype
		pos = 4;
		_builder.AddField(mt, pos, "Subtype", DBDataTypes.DBTypeNumeric, 2, 0, false);
		// 5, Name
		pos = 5;
		_builder.AddField(mt, pos, "Name", DBDataTypes.DBTypeString, MaxLenName, 0, false);
		// 6, Value
		pos = 6;
		_builder.AddField(mt, pos, "Value", DBDataTypes.DBTypeNumeric, 0, 0, false);
		// Primary key
		pos = 0;
		pos = 1;
		_builder.AddPrimaryKeyPosition(mt, 1);
	}

	/// <summary>
	/// Declares CategoryValue, 1005, keyed by DomainId and DataAreaId together, so one DomainId can
	/// hold several rows that differ in DataAreaId. Name and Description use the fixed lengths 20
	/// and 40 rather than the MaxLen constants. The foreign key to FieldDefinition uses field 1
	/// only, matching that table's one-field key, and gets no IndexForeignKey call.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void CategoryValue()
	{	int mt = (int) TablesEnum.CategoryValue, pos = 0;
		_builder.AddTable(mt, "CategoryValue", SolutionPackageId);
		// 1, DomainId
		pos = 1;
		_builder.AddField(mt, pos, "DomainId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// 2, DataAreaId
		pos = 2;
		_builder.AddField(mt, pos, "DataAreaId", DBDataTypes.DBTypeNumeric, 3, 0, false);
		// 3, Name
		pos = 3;
		_builder.AddField(mt, pos, "Name", DBDataTypes.DBTypeString, 20, 0, false);
		// 4, Description
		pos = 4;
		_builder.AddField(mt, pos, "Description", DBDataTypes.DBTypeString, 40, 0, false);
		// Primary key
		pos = 0;
		pos = 1;
		_builder.AddPrimaryKeyPosition(mt, 1);
		pos = 2;
		_builder.AddPrimaryKeyPosition(mt, 2);

		// Foreign keys
		int fk = 0;
		// IdFk
		fk = 1;
		var tbl = (int) TablesEnum.FieldDefinition;
		_builder.AddForeignKey(mt, fk, "FieldDefinition", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 1);
	}

	/// <summary>
	/// Declares Domain, 1006, keyed by ObjectId. Field 1 is a foreign key to Object and field 2 a
	/// foreign key to FieldDefinition; only the second is indexed, as index 1.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void Domain()
	{	int mt = (int) TablesEnum.Domain, pos = 0;
		_builder.AddTable(mt, "Domain", SolutionPackageId);
		// 1, ObjectId
		pos = 1;
		_builder.AddField(mt, pos, "ObjectId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// 2, DomainId
		pos = 2;
		_builder.AddField(mt, pos, "DomainId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// Primary key
		pos = 0;
		pos = 1;
		_builder.AddPrimaryKeyPosition(mt, 1);

		// Foreign keys
		int fk = 0;
		// IdFk
		fk = 1;
		var tbl = (int) TablesEnum.Object;
		_builder.AddForeignKey(mt, fk, "Object", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 1);
		// DomainIdFk
		fk = 2;
		tbl = (int) TablesEnum.FieldDefinition;
		_builder.AddForeignKey(mt, fk, "FieldDefinition", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 2);
		_builder.IndexForeignKey(mt, fk, "DomainIdFk", 1);
	}

	/// <summary>
	/// Declares Table, 1011, keyed by ObjectId, which is also its foreign key into Object. Field,
	/// Index and ForeignKey all refer back to it through their field 1.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void Table()
	{	int mt = (int) TablesEnum.Table, pos = 0;
		_builder.AddTable(mt, "Table", SolutionPackageId);
		// 1, ObjectId
		pos = 1;
		_builder.AddField(mt, pos, "ObjectId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// 2, DataAreaId
		pos = 2;
		_builder.AddField(mt, pos, "DataAreaId", DBDataTypes.DBTypeNumeric, 4, 0, false);
		// Primary key
		pos = 0;
		pos = 1;
		_builder.AddPrimaryKeyPosition(mt, 1);

		// Foreign keys
		int fk = 0;
		// IdFk
		fk = 1;
		var tbl = (int) TablesEnum.Object;
		_builder.AddForeignKey(mt, fk, "Object", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 1);
	}

	/// <summary>
	/// Declares Field, 1012, keyed by TableId and Position, so a field is found by its table and
	/// its number within it. PrimaryKeyPosition, IndexPosition and ForeignKeyPosition point at it
	/// with two-field foreign keys that follow this pair.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void Field()
	{	int mt = (int) TablesEnum.Field, pos = 0;
		_builder.AddTable(mt, "Field", SolutionPackageId);
		// 1, TableId
		pos = 1;
		_builder.AddField(mt, pos, "TableId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// 2, Position
		pos = 2;
		_builder.AddField(mt, pos, "Position", DBDataTypes.DBTypeNumeric, 4, 0, false);
		// 3, Name
		pos = 3;
		_builder.AddField(mt, pos, "Name", DBDataTypes.DBTypeString, MaxLenName, 0, false);
		// 4, DefValueId
		pos = 4;
		_builder.AddField(mt, pos, "DefValueId", DBDataTypes.DBTypeNumeric, 2, 0, false);
		// 5, DomainId
		pos = 5;
		// DomainId and LinkedDomainId are the only fields here passing true as the seventh
		// argument. They are also the two foreign keys below that get indexes.
		_builder.AddField(mt, pos, "DomainId", DBDataTypes.DBTypeNumeric, 8, 0, true);
		// 6, LinkedDomainId
		pos = 6;
		_builder.AddField(mt, pos, "LinkedDomainId", DBDataTypes.DBTypeNumeric, 8, 0, true);
		// 7, FldSize
		pos = 7;
		_builder.AddField(mt, pos, "FldSize", DBDataTypes.DBTypeNumeric, 0, 0, false);
		// 8, FldDec
		pos = 8;
		_builder.AddField(mt, pos, "FldDec", DBDataTypes.DBTypeNumeric, 0, 0, false);
		// 9, SecurityModel
		pos = 9;
		_builder.AddField(mt, pos, "SecurityModel", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// Primary key
		pos = 0;
		pos = 1;
		_builder.AddPrimaryKeyPosition(mt, 1);
		pos = 2;
		_builder.AddPrimaryKeyPosition(mt, 2);

		// Foreign keys
		int fk = 0;
		// TableIdFk
		fk = 1;
		// Foreign key 1 uses field 1, the first field of the primary key, and gets no index of its
		// own. Foreign keys 2 and 3 get index numbers 1 and 2.
		var tbl = (int) TablesEnum.Table;
		_builder.AddForeignKey(mt, fk, "Table", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 1);
		// DomainIdFk
		fk = 2;
		tbl = (int) TablesEnum.FieldDefinition;
		_builder.AddForeignKey(mt, fk, "FieldDefinition", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 5);
		_builder.IndexForeignKey(mt, fk, "DomainIdFk", 1);
		// LinkedDomainIdFk
		fk = 3;
		// LinkedDomainId refers to Domain (1006), while DomainId refers to FieldDefinition.
		tbl = (int) TablesEnum.Domain;
		_builder.AddForeignKey(mt, fk, "Domain", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 6);
		_builder.IndexForeignKey(mt, fk, "LinkedDomainIdFk", 2);
	}

	/// <summary>
	/// Declares PrimaryKeyPosition, 1013, keyed by TableId and DataAreaId. Its one foreign key into
	/// Field lists fields 1 and 3, TableId and Position. Because Field is keyed on two fields, both
	/// positions are needed, so a key entry must name an existing field of an existing table.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void PrimaryKeyPosition()
	{	int mt = (int) TablesEnum.PrimaryKeyPosition, pos = 0;
		_builder.AddTable(mt, "PrimaryKeyPosition", SolutionPackageId);
		// 1, TableId
		pos = 1;
		_builder.AddField(mt, pos, "TableId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// 2, DataAreaId
		pos = 2;
		_builder.AddField(mt, pos, "DataAreaId", DBDataTypes.DBTypeNumeric, 2, 0, false);
		// 3, Position
		pos = 3;
		_builder.AddField(mt, pos, "Position", DBDataTypes.DBTypeNumeric, 4, 0, false);
		// Primary key
		pos = 0;
		pos = 1;
		_builder.AddPrimaryKeyPosition(mt, 1);
		pos = 2;
		_builder.AddPrimaryKeyPosition(mt, 2);

		// Foreign keys
		int fk = 0;
		// TableIdFk
		fk = 1;
		var tbl = (int) TablesEnum.Field;
		_builder.AddForeignKey(mt, fk, "Field", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 1);
		_builder.AddForeignKeyPosition(mt, fk, 3);
	}

	/// <summary>
	/// Declares Index, 1014, keyed by TableId and IndexId, the pair that IndexPosition's first
	/// foreign key points at. Unique is numeric with length 0.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void Index()
	{	int mt = (int) TablesEnum.Index, pos = 0;
		_builder.AddTable(mt, "Index", SolutionPackageId);
		// 1, TableId
		pos = 1;
		_builder.AddField(mt, pos, "TableId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// 2, IndexId
		pos = 2;
		_builder.AddField(mt, pos, "IndexId", DBDataTypes.DBTypeNumeric, 4, 0, false);
		// 3, Name
		pos = 3;
		_builder.AddField(mt, pos, "Name", DBDataTypes.DBTypeString, MaxLenName, 0, false);
		// 4, Unique
		pos = 4;
		_builder.AddField(mt, pos, "Unique", DBDataTypes.DBTypeNumeric, 0, 0, false);
		// Primary key
		pos = 0;
		pos = 1;
		_builder.AddPrimaryKeyPosition(mt, 1);
		pos = 2;
		_builder.AddPrimaryKeyPosition(mt, 2);

		// Foreign keys
		int fk = 0;
		// TableIdFk
		fk = 1;
		var tbl = (int) TablesEnum.Table;
		_builder.AddForeignKey(mt, fk, "Table", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 1);
	}

	/// <summary>
	/// Declares IndexPosition, 1015, keyed by its first three fields. Its two two-field foreign
	/// keys share field 1, TableId: fields 1 and 2 must name an Index row, and fields 1 and 4 a
	/// Field row. An index entry and the field it covers therefore always belong to the same table.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void IndexPosition()
	{	int mt = (int) TablesEnum.IndexPosition, pos = 0;
		_builder.AddTable(mt, "IndexPosition", SolutionPackageId);
		// 1, TableId
		pos = 1;
		_builder.AddField(mt, pos, "TableId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// 2, IndexId
		pos = 2;
		_builder.AddField(mt, pos, "IndexId", DBDataTypes.DBTypeNumeric, 4, 0, false);
		// 3, DataAreaId
		pos = 3;
		_builder.AddField(mt, pos, "DataAreaId", DBDataTypes.DBTypeNumeric, 4, 0, false);
		// 4, Position
		pos = 4;
		_builder.AddField(mt, pos, "Position", DBDataTypes.DBTypeNumeric, 4, 0, false);
		// 5, Order
		pos = 5;
		_builder.AddField(mt, pos, "Order", DBDataTypes.DBTypeNumeric, 0, 0, false);
		// Primary key
		pos = 0;
		pos = 1;
		_builder.AddPrimaryKeyPosition(mt, 1);
		pos = 2;
		_builder.AddPrimaryKeyPosition(mt, 2);
		pos = 3;
		_builder.AddPrimaryKeyPosition(mt, 3);

		// Foreign keys
		int fk = 0;
		// TableIdFk
		fk = 1;
		var tbl = (int) TablesEnum.Index;
		_builder.AddForeignKey(mt, fk, "Index", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 1);
		_builder.AddForeignKeyPosition(mt, fk, 2);
		// DataAreaIdFk
		fk = 2;
		tbl = (int) TablesEnum.Field;
		_builder.AddForeignKey(mt, fk, "Field", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 1);
		_builder.AddForeignKeyPosition(mt, fk, 4);
	}

	/// <summary>
	/// Declares ForeignKey, 1016, keyed by TableId and ForeignKeyId. Both of its foreign keys point
	/// at Table: key 1 through field 1, TableId, and key 2 through field 4, ReferencedTableId. Only
	/// key 2 is indexed.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void ForeignKey()
	{	int mt = (int) TablesEnum.ForeignKey, pos = 0;
		_builder.AddTable(mt, "ForeignKey", SolutionPackageId);
		// 1, TableId
		pos = 1;
		_builder.AddField(mt, pos, "TableId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// 2, ForeignKeyId
		pos = 2;
		_builder.AddField(mt, pos, "ForeignKeyId", DBDataTypes.DBTypeNumeric, 4, 0, false);
		// 3, Name
		pos = 3;
		_builder.AddField(mt, pos, "Name", DBDataTypes.DBTypeString, MaxLenName, 0, false);
		// 4, ReferencedTableId
		pos = 4;
		_builder.AddField(mt, pos, "ReferencedTableId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// Primary key
		pos = 0;
		pos = 1;
		_builder.AddPrimaryKeyPosition(mt, 1);
		pos = 2;
		_builder.AddPrimaryKeyPosition(mt, 2);

		// Foreign keys
		int fk = 0;
		// TableIdFk
		fk = 1;
		var tbl = (int) TablesEnum.Table;
		_builder.AddForeignKey(mt, fk, "Table", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 1);
		// ReferencedTableFk
		fk = 2;
		// tbl still holds Table, 1011, so key 2 refers to the same table as key 1.
		tbl += 0;	// Avoid same Line
		_builder.AddForeignKey(mt, fk, "ReferencedTable", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 4);
		_builder.IndexForeignKey(mt, fk, "ReferencedTableFk", 1);
	}

	/// <summary>
	/// Declares ForeignKeyPosition, 1017, keyed by its first three fields; field 3, DataAreaId, is
	/// declared as a string of length 2. Its foreign key into Field uses fields 1 and 4, TableId
	/// and Position, in the same pattern as IndexPosition's second key.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void ForeignKeyPosition()
	{	int mt = (int) TablesEnum.ForeignKeyPosition, pos = 0;
		_builder.AddTable(mt, "ForeignKeyPosition", SolutionPackageId);
		// 1, TableId
		pos = 1;
		_builder.AddField(mt, pos, "TableId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// 2, ForeignKeyId
		pos = 2;
		_builder.AddField(mt, pos, "ForeignKeyId", DBDataTypes.DBTypeNumeric, 4, 0, false);
		// 3, DataAreaId
		pos = 3;
		_builder.AddField(mt, pos, "DataAreaId", DBDataTypes.DBTypeString, 2, 0, false);
		// 4, Position
		pos = 4;
		_builder.AddField(mt, pos, "Position", DBDataTypes.DBTypeNumeric, 4, 0, false);
		// Primary key
		pos = 0;
		pos = 1;
		_builder.AddPrimaryKeyPosition(mt, 1);
		pos = 2;
		_builder.AddPrimaryKeyPosition(mt, 2);
		pos = 3;
		_builder.AddPrimaryKeyPosition(mt, 3);

		// Foreign keys
		int fk = 0;
		// TableIdFk
		fk = 1;
		var tbl = (int) TablesEnum.Field;
		_builder.AddForeignKey(mt, fk, "Field", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 1);
		_builder.AddForeignKeyPosition(mt, fk, 4);
	}

	/// <summary>
	/// Declares Module, 1111, one row per object through ObjectId, which is both key and foreign
	/// key into Object. ContentParsed is binary with length 0.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void Module()
	{	int mt = (int) TablesEnum.Module, pos = 0;
		_builder.AddTable(mt, "Module", SolutionPackageId);
		// 1, ObjectId
		pos = 1;
		_builder.AddField(mt, pos, "ObjectId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// 2, ContentParsed
		pos = 2;
		_builder.AddField(mt, pos, "ContentParsed", DBDataTypes.DBTypeBinary, 0, 0, false);
		// Primary key
		pos = 0;
		pos = 1;
		_builder.AddPrimaryKeyPosition(mt, 1);

		// Foreign keys
		int fk = 0;
		// ObjectIdFk
		fk = 1;
		var tbl = (int) TablesEnum.Object;
		_builder.AddForeignKey(mt, fk, "Object", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 1);
	}

	/// <summary>
	/// Declares Compiled, 1112, keyed by ObjectId and tied to Object. SolutionCompiledTable names
	/// fields 1, 2, 4 and 5 of this table by number, so this field order and that enum must change
	/// together.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void Compiled()
	{	int mt = (int) TablesEnum.Compiled, pos = 0;
		_builder.AddTable(mt, "Compiled", SolutionPackageId);
		// 1, ObjectId
		pos = 1;
		_builder.AddField(mt, pos, "ObjectId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// 2, TimeStamp
		pos = 2;
		_builder.AddField(mt, pos, "TimeStamp", DBDataTypes.DBTypeInstant, 8, 0, false);
		// 3, Content
		pos = 3;
		_builder.AddField(mt, pos, "Content", DBDataTypes.DBTypeBinary, 0, 0, false);
		// 4, LastSource
		pos = 4;
		_builder.AddField(mt, pos, "LastSource", DBDataTypes.DBTypeNumeric, 0, 0, false);
		// 5, LastRelease
		pos = 5;
		_builder.AddField(mt, pos, "LastRelease", DBDataTypes.DBTypeNumeric, 0, 0, false);
		// Primary key
		pos = 0;
		pos = 1;
		_builder.AddPrimaryKeyPosition(mt, 1);

		// Foreign keys
		int fk = 0;
		// ModuleIdFk
		fk = 1;
		var tbl = (int) TablesEnum.Object;
		_builder.AddForeignKey(mt, fk, "Object", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 1);

		// Indexes
		int ix;
		// TimeStamp
		ix = 1;
		// Three single-field indexes, numbered 1 to 3, cover fields 2, 4 and 5. Each passes false
		// to AddIndex and true to AddIndexPosition.
		_builder.AddIndex(mt, ix, "TimeStamp", false);
		pos = 1;
		_builder.AddIndexPosition(mt, ix, 2, true);
		// LastSource
		ix = 2;
		_builder.AddIndex(mt, ix, "LastSource", false);
		pos = 1;
		_builder.AddIndexPosition(mt, ix, 4, true);
		// LastRelease
		ix = 3;
		_builder.AddIndex(mt, ix, "LastRelease", false);
		pos = 1;
		_builder.AddIndexPosition(mt, ix, 5, true);
	}

	/// <summary>
	/// Declares Dependency, 1113, keyed by the pair ModuleId and DependentId, so each pair is
	/// stored at most once. Both foreign keys point at Compiled rather than Module, so a dependency
	/// can only be recorded between objects that each have a Compiled row. SolutionDependencyTable
	/// reads fields 1 and 2 by number.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void Dependency()
	{	int mt = (int) TablesEnum.Dependency, pos = 0;
		_builder.AddTable(mt, "Dependency", SolutionPackageId);
		// 1, ModuleId
		pos = 1;
		_builder.AddField(mt, pos, "ModuleId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// 2, DependentId
		pos = 2;
		_builder.AddField(mt, pos, "DependentId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// Primary key
		pos = 0;
		pos = 1;
		_builder.AddPrimaryKeyPosition(mt, 1);
		pos = 2;
		_builder.AddPrimaryKeyPosition(mt, 2);

		// Foreign keys
		int fk = 0;
		// ModuleIdFk
		fk = 1;
		var tbl = (int) TablesEnum.Compiled;
		_builder.AddForeignKey(mt, fk, "Compiled", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 1);
		// DependentIdFk
		fk = 2;
		// As in ForeignKey(), tbl stays 1112, so key 2 also refers to Compiled; only key 2 is
		// indexed, as index 1.
		tbl += 0;	// Avoid same Line
		_builder.AddForeignKey(mt, fk, "DependentModule", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 2);
		_builder.IndexForeignKey(mt, fk, "DependentIdFk", 1);
	}

	/// <summary>
	/// Declares Style, 1211, one row per object with a binary Content. FormStyle's second foreign
	/// key points here, and StyleFields.ObjectId names field 1.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void Style()
	{	int mt = (int) TablesEnum.Style, pos = 0;
		_builder.AddTable(mt, "Style", SolutionPackageId);
		// 1, ObjectId
		pos = 1;
		_builder.AddField(mt, pos, "ObjectId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// 2, Content
		pos = 2;
		_builder.AddField(mt, pos, "Content", DBDataTypes.DBTypeBinary, 0, 0, false);
		// Primary key
		pos = 0;
		pos = 1;
		_builder.AddPrimaryKeyPosition(mt, 1);

		// Foreign keys
		int fk = 0;
		// ObjectIdFk
		fk = 1;
		var tbl = (int) TablesEnum.Object;
		_builder.AddForeignKey(mt, fk, "Object", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 1);
	}

	/// <summary>
	/// Declares Form, 1311, one row per object. It carries two binary fields, a numeric LastRelease
	/// and two strings sized by MaxLenName and MaxLenDescription.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void Form()
	{	int mt = (int) TablesEnum.Form, pos = 0;
		_builder.AddTable(mt, "Form", SolutionPackageId);
		// 1, ObjectId
		pos = 1;
		_builder.AddField(mt, pos, "ObjectId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// 2, Content
		pos = 2;
		_builder.AddField(mt, pos, "Content", DBDataTypes.DBTypeBinary, 0, 0, false);
		// 3, ContentParsed
		pos = 3;
		_builder.AddField(mt, pos, "ContentParsed", DBDataTypes.DBTypeBinary, 0, 0, false);
		// 4, LastRelease
		pos = 4;
		_builder.AddField(mt, pos, "LastRelease", DBDataTypes.DBTypeNumeric, 0, 0, false);
		// 5, DialogName
		pos = 5;
		_builder.AddField(mt, pos, "DialogName", DBDataTypes.DBTypeString, MaxLenName, 0, false);
		// 6, Description
		pos = 6;
		_builder.AddField(mt, pos, "Description", DBDataTypes.DBTypeString, MaxLenDescription, 0, false);
		// Primary key
		pos = 0;
		pos = 1;
		_builder.AddPrimaryKeyPosition(mt, 1);

		// Foreign keys
		int fk = 0;
		// ObjectIdFk
		fk = 1;
		var tbl = (int) TablesEnum.Object;
		_builder.AddForeignKey(mt, fk, "Object", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 1);
	}

	/// <summary>
	/// Declares FormStyle, 1312, keyed by FormObjectId and DataAreaId, so a form holds one
	/// StyleObjectId per DataAreaId. Field 1 must name a Form row and field 3 a Style row; only the
	/// Style key gets an index.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void FormStyle()
	{	int mt = (int) TablesEnum.FormStyle, pos = 0;
		_builder.AddTable(mt, "FormStyle", SolutionPackageId);
		// 1, FormObjectId
		pos = 1;
		_builder.AddField(mt, pos, "FormObjectId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// 2, DataAreaId
		pos = 2;
		_builder.AddField(mt, pos, "DataAreaId", DBDataTypes.DBTypeNumeric, 4, 0, false);
		// 3, StyleObjectId
		pos = 3;
		_builder.AddField(mt, pos, "StyleObjectId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// Primary key
		pos = 0;
		pos = 1;
		_builder.AddPrimaryKeyPosition(mt, 1);
		pos = 2;
		_builder.AddPrimaryKeyPosition(mt, 2);

		// Foreign keys
		int fk = 0;
		// FormObjectIdFk
		fk = 1;
		var tbl = (int) TablesEnum.Form;
		_builder.AddForeignKey(mt, fk, "Form", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 1);
		// StyleObjectIdFk
		fk = 2;
		tbl = (int) TablesEnum.Style;
		_builder.AddForeignKey(mt, fk, "Style", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 3);
		_builder.IndexForeignKey(mt, fk, "StyleObjectIdFk", 1);
	}

	/// <summary>
	/// Declares ImageLib, 1411. Its one field is both key and foreign key into Object, and
	/// ImageItem's foreign key points here.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void ImageLib()
	{	int mt = (int) TablesEnum.ImageLib, pos = 0;
		_builder.AddTable(mt, "ImageLib", SolutionPackageId);
		// 1, ObjectId
		pos = 1;
		_builder.AddField(mt, pos, "ObjectId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// Primary key
		pos = 0;
		pos = 1;
		_builder.AddPrimaryKeyPosition(mt, 1);

		// Foreign keys
		int fk = 0;
		// ObjectIdFk
		fk = 1;
		var tbl = (int) TablesEnum.Object;
		_builder.AddForeignKey(mt, fk, "Object", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 1);
	}

	/// <summary>
	/// Declares ImageItem, 1412, keyed by ObjectId and RefSeq, so one library holds many items told
	/// apart by RefSeq. Index 1 lists fields 1 and 3, ObjectId then Name, with the same true flag
	/// as the other Name indexes.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void ImageItem()
	{	int mt = (int) TablesEnum.ImageItem, pos = 0;
		_builder.AddTable(mt, "ImageItem", SolutionPackageId);
		// 1, ObjectId
		pos = 1;
		_builder.AddField(mt, pos, "ObjectId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// 2, RefSeq
		pos = 2;
		_builder.AddField(mt, pos, "RefSeq", DBDataTypes.DBTypeNumeric, 4, 0, false);
		// 3, Name
		pos = 3;
		_builder.AddField(mt, pos, "Name", DBDataTypes.DBTypeString, MaxLenName, 0, false);
		// 4, Category
		pos = 4;
		_builder.AddField(mt, pos, "Category", DBDataTypes.DBTypeNumeric, 2, 0, false);
		// 5, Content
		pos = 5;
		_builder.AddField(mt, pos, "Content", DBDataTypes.DBTypeBinary, 0, 0, false);
		// Primary key
		pos = 0;
		pos = 1;
		_builder.AddPrimaryKeyPosition(mt, 1);
		pos = 2;
		_builder.AddPrimaryKeyPosition(mt, 2);

		// Foreign keys
		int fk = 0;
		// ObjectIdFk
		fk = 1;
		var tbl = (int) TablesEnum.ImageLib;
		_builder.AddForeignKey(mt, fk, "ImageLib", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 1);

		// Indexes
		int ix;
		// Name
		ix = 1;
		_builder.AddIndex(mt, ix, "Name", true);
		pos = 1;
		_builder.AddIndexPosition(mt, ix, 1, false);
		pos = 2;
		_builder.AddIndexPosition(mt, ix, 3, false);
	}

	/// <summary>
	/// Declares the Event table, 2001; the method is named Events but passes TablesEnum.Event. Its
	/// Id is numeric with length 4 and, unlike the other Id fields here, passes no extra arguments.
	/// The table has no foreign keys.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void Events()
	{	int mt = (int) TablesEnum.Event, pos = 0;
		_builder.AddTable(mt, "Event", SolutionPackageId);
		// 1, Id
		pos = 1;
		_builder.AddField(mt, pos, "Id", DBDataTypes.DBTypeNumeric, 4, 0, false);
		// 2, TimeStamp
		pos = 2;
		_builder.AddField(mt, pos, "TimeStamp", DBDataTypes.DBTypeInstant, 0, 0, false);
		// 3, Content
		pos = 3;
		// Content is the table's only field passing true as the seventh argument.
		_builder.AddField(mt, pos, "Content", DBDataTypes.DBTypeString, 50, 0, true);
		// Primary key
		pos = 0;
		pos = 1;
		_builder.AddPrimaryKeyPosition(mt, 1);
	}

	/// <summary>
	/// Declares DroppedObject, 2002, keyed by ObjectId with no foreign key into Object, so its rows
	/// do not depend on an Object row existing. Index 1 covers TimeStamp alone.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void DroppedObjects()
	{	int mt = (int) TablesEnum.DroppedObject, pos = 0;
		_builder.AddTable(mt, "DroppedObject", SolutionPackageId);
		// 1, ObjectId
		pos = 1;
		_builder.AddField(mt, pos, "ObjectId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// 2, TimeStamp
		pos = 2;
		_builder.AddField(mt, pos, "TimeStamp", DBDataTypes.DBTypeInstant, 0, 0, false);
		// Primary key
		pos = 0;
		pos = 1;
		_builder.AddPrimaryKeyPosition(mt, 1);

		// Indexes
		int ix;
		// TimeStamp
		ix = 1;
		_builder.AddIndex(mt, ix, "TimeStamp", false);
		pos = 1;
		_builder.AddIndexPosition(mt, ix, 2, true);
	}

	/// <summary>
	/// Declares User, 2101. Name is sized by MaxLenDescription (100), not MaxLenName, and index 1
	/// covers it with the true flag shared by the other Name indexes.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void Users()
	{	int mt = (int) TablesEnum.User, pos = 0;
		_builder.AddTable(mt, "User", SolutionPackageId);
		// 1, Id
		pos = 1;
		_builder.AddField(mt, pos, "Id", DBDataTypes.DBTypeNumeric, 8, 0, false, true, 1001);
		// 2, Name
		pos = 2;
		_builder.AddField(mt, pos, "Name", DBDataTypes.DBTypeString, MaxLenDescription, 0, false);
		// Primary key
		pos = 0;
		pos = 1;
		_builder.AddPrimaryKeyPosition(mt, 1);

		// Indexes
		int ix;
		// Name
		ix = 1;
		_builder.AddIndex(mt, ix, "Name", true);
		pos = 1;
		_builder.AddIndexPosition(mt, ix, 2, false);
	}

	/// <summary>
	/// Declares Preference, 2102, keyed by ObjectId and Preference. Field 1 is named ObjectId, but
	/// its foreign key points at User, so it must hold a User id. Name is a string of declared
	/// length 0.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void Preferences()
	{	int mt = (int) TablesEnum.Preference, pos = 0;
		_builder.AddTable(mt, "Preference", SolutionPackageId);
		// 1, ObjectId
		pos = 1;
		_builder.AddField(mt, pos, "ObjectId", DBDataTypes.DBTypeNumeric, 8, 0, false);
		// 2, Preference
		pos = 2;
		_builder.AddField(mt, pos, "Preference", DBDataTypes.DBTypeNumeric, 4, 0, false);
		// 3, Name
		pos = 3;
		_builder.AddField(mt, pos, "Name", DBDataTypes.DBTypeString, 0, 0, false);
		// Primary key
		pos = 0;
		pos = 1;
		_builder.AddPrimaryKeyPosition(mt, 1);
		pos = 2;
		_builder.AddPrimaryKeyPosition(mt, 2);

		// Foreign keys
		int fk = 0;
		// ObjectIdFk
		fk = 1;
		var tbl = (int) TablesEnum.User;
		_builder.AddForeignKey(mt, fk, "User", tbl);
		_builder.AddForeignKeyPosition(mt, fk, 1);
	}
}

partial class SolutionDbBuilder
{
	/// <summary>
	/// The only place _builder is set. The field is readonly, so every method of an instance writes
	/// into the one builder made here, and GetSpecs relies on that to read Specs after Build.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public SolutionDbBuilder()
	{	_builder = StructureFactory.CreateDatabaseSpecsBuilder();
	}

}
#endregion
}
