/*
 * Each class here describes one schema change to a database as an IImpactStep: the constructor
 * captures the table, index, field, package or compiled-binary identifiers and any specs it needs.
 * Execute applies that single change through the given ITransaction. Icon marks the step as a
 * create, alter or drop. GetDescription builds a readable line from a Resources format string.
 * Some descriptions take names from the dbSpecs passed in and others from the transaction's
 * current table specs, so the state of the transaction when GetDescription is called can change
 * the text.
 */
namespace Velvizo.Database.Impact
{
	using Interfaces;
	using Structure;

	/// <summary>
	/// Removes a code package by its id; the description looks the name up in the transaction
	/// parent's PackageNames map rather than in dbSpecs.
	/// </summary>
	internal sealed class DropPackage : IImpactStep
	{
		private readonly long _packageId;

		public DropPackage(long packageId)
		{
			_packageId = packageId;
		}

		public void Execute(ITransaction tx)
		{
			tx.DropPackage(_packageId);
		}

		public ImpactStepIcon Icon
		{
			get { return ImpactStepIcon.Drop; }
		}

		public string GetDescription(ITransaction tx, IDatabaseSpecs dbSpecs)
		{
			// The indexer is keyed by _packageId, so the package must still be listed in
			// PackageNames when this is called.
			return string.Format(Resources.CodePackage2, tx.Parent.PackageNames[_packageId]);
		}
	}

	/// <summary>
	/// Gives an existing index a new name without rebuilding it; the index is addressed by the
	/// table id together with its per-table int id.
	/// </summary>
	internal sealed class RenameIndex : IImpactStep
	{
		private readonly long _tableId;
		private readonly int _indexId;
		private readonly string _newName;

		public RenameIndex(long tableId, int indexId, string newName)
		{
			_tableId = tableId;
			_indexId = indexId;
			_newName = newName;
		}

		public void Execute(ITransaction tx)
		{
			tx.GetTable(_tableId).RenameIndex(_indexId, _newName);
		}

		public ImpactStepIcon Icon
		{
			get { return ImpactStepIcon.Alter; }
		}

		public string GetDescription(ITransaction tx, IDatabaseSpecs dbSpecs)
		{
			ITableSpecs tbSpecs = dbSpecs.Tables[_tableId];
			// The old name comes from dbSpecs and the new one from _newName, so the text reads
			// table, old name, new name in that order.
			return string.Format(Resources._0RenameIndexTo1, tbSpecs.FullName, tbSpecs.Indexes[_indexId].Name, _newName);
		}
	}

	/// <summary>
	/// Removes one index from a table, addressed by table id and per-table index id.
	/// </summary>
	internal sealed class DropIndex : IImpactStep
	{
		private readonly long _tableId;
		private readonly int _indexId;

		public DropIndex(long tableId, int indexId)
		{
			_tableId = tableId;
			_indexId = indexId;
		}

		public void Execute(ITransaction tx)
		{
			tx.GetTable(_tableId).DropIndex(_indexId);
		}

		public ImpactStepIcon Icon
		{
			get { return ImpactStepIcon.Drop; }
		}

		public string GetDescription(ITransaction tx, IDatabaseSpecs dbSpecs)
		{
			ITableSpecs tbSpecs = dbSpecs.Tables[_tableId];
			// The table name comes from dbSpecs, but the index name comes from the transaction's
			// own table specs. The index must therefore still exist there when the description is
			// built.
			return string.Format(Resources._0DropIndex1, tbSpecs.FullName, tx.GetTable(_tableId).TableSpecs.Indexes[_indexId].Name);
		}
	}

	internal sealed class DropPrimaryKey : IImpactStep
	{
		private readonly long _tableId;

		public DropPrimaryKey(long tableId)
		{
			_tableId = tableId;
		}

		public void Execute(ITransaction tx)
		{
			tx.GetTable(_tableId).DropPrimaryKey();
		}

		public ImpactStepIcon Icon
		{
			get { return ImpactStepIcon.Drop; }
		}

		public string GetDescription(ITransaction tx, IDatabaseSpecs dbSpecs)
		{
			// The whole description is read from the transaction's table, so it does not depend on
			// dbSpecs at all.
			return string.Format(Resources._0DropPrimaryKey, tx.GetTable(_tableId).TableSpecs.FullName);
		}
	}

	/// <summary>
	/// Removes one column, addressed by table id and per-table field id.
	/// </summary>
	internal sealed class DropField : IImpactStep
	{
		private readonly long _tableId;
		private readonly int _fieldId;

		public DropField(long tableId, int fieldId)
		{
			_tableId = tableId;
			_fieldId = fieldId;
		}

		public void Execute(ITransaction tx)
		{
			tx.GetTable(_tableId).DropField(_fieldId);
		}

		public ImpactStepIcon Icon
		{
			get { return ImpactStepIcon.Drop; }
		}

		public string GetDescription(ITransaction tx, IDatabaseSpecs dbSpecs)
		{
			string tableName = dbSpecs.Tables[_tableId].FullName;
			// As in DropIndex, the column name is read from the table the transaction holds rather
			// than from dbSpecs.
			string columnName = tx.GetTable(_tableId).TableSpecs.Fields[_fieldId].Name;
			return string.Format(Resources._0DropColumn1, tableName, columnName);
		}
	}

	/// <summary>
	/// Changes an existing column to match the stored field specs; ModifyField receives the whole
	/// specs object, not only the changed parts.
	/// </summary>
	internal sealed class AlterField : IImpactStep
	{
		private readonly long _tableId;
		private readonly IFieldSpecs _specs;

		public AlterField(long tableId, IFieldSpecs specs)
		{
			_tableId = tableId;
			_specs = specs;
		}

		public void Execute(ITransaction tx)
		{
			tx.GetTable(_tableId).ModifyField(_specs);
		}

		public ImpactStepIcon Icon
		{
			get { return ImpactStepIcon.Alter; }
		}

		public string GetDescription(ITransaction tx, IDatabaseSpecs dbSpecs)
		{
			return string.Format(Resources._0AlterColumn1, dbSpecs.Tables[_tableId].FullName, _specs.Name);
		}
	}

	internal sealed class CreateField : IImpactStep
	{
		private readonly long _tableId;
		private readonly IFieldSpecs _specs;

		public CreateField(long tableId, IFieldSpecs specs)
		{
			_tableId = tableId;
			_specs = specs;
		}

		public void Execute(ITransaction tx)
		{
			tx.GetTable(_tableId).CreateField(_specs);
		}

		public ImpactStepIcon Icon
		{
			get { return ImpactStepIcon.Create; }
		}

		public string GetDescription(ITransaction tx, IDatabaseSpecs dbSpecs)
		{
			return string.Format(Resources._0AddColumn1, dbSpecs.Tables[_tableId].FullName, _specs.Name);
		}
	}

	/// <summary>
	/// Adds a primary key built from the stored specs; the description shows only the table name,
	/// since the key specs carry no name used here.
	/// </summary>
	internal sealed class CreatePrimaryKey : IImpactStep
	{
		private readonly long _tableId;
		private readonly IPrimaryKeySpecs _specs;

		public CreatePrimaryKey(long tableId, IPrimaryKeySpecs specs)
		{
			_tableId = tableId;
			_specs = specs;
		}

		public void Execute(ITransaction tx)
		{
			tx.GetTable(_tableId).CreatePrimaryKey(_specs);
		}

		public ImpactStepIcon Icon
		{
			get { return ImpactStepIcon.Create; }
		}

		public string GetDescription(ITransaction tx, IDatabaseSpecs dbSpecs)
		{
			return string.Format(Resources._0AddPrimaryKey, dbSpecs.Tables[_tableId].FullName);
		}
	}

	internal sealed class CreateIndex : IImpactStep
	{
		private readonly long _tableId;
		private readonly IIndexSpecs _specs;

		public CreateIndex(long tableId, IIndexSpecs specs)
		{
			_tableId = tableId;
			_specs = specs;
		}

		public void Execute(ITransaction tx)
		{
			tx.GetTable(_tableId).CreateIndex(_specs);
		}

		public ImpactStepIcon Icon
		{
			get { return ImpactStepIcon.Create; }
		}

		public string GetDescription(ITransaction tx, IDatabaseSpecs dbSpecs)
		{
			ITableSpecs tbSpecs = dbSpecs.Tables[_tableId];
			return string.Format(Resources._0AddIndex1, tbSpecs.FullName, _specs.Name);
		}
	}

	/// <summary>
	/// Creates a package from the database specs captured at construction, which may differ from
	/// the dbSpecs later passed to GetDescription.
	/// </summary>
	internal sealed class CreatePackage : IImpactStep
	{
		private readonly IDatabaseSpecs _dbSpecs;
		private readonly long _packageId;

		public CreatePackage(IDatabaseSpecs dbSpecs, long packageId)
		{
			_dbSpecs = dbSpecs;
			_packageId = packageId;
		}

		public void Execute(ITransaction tx)
		{
			tx.CreatePackage(_dbSpecs, _packageId);
		}

		public ImpactStepIcon Icon
		{
			get { return ImpactStepIcon.Create; }
		}

		public string GetDescription(ITransaction tx, IDatabaseSpecs dbSpecs)
		{
			// The name is looked up in the dbSpecs argument, not in the _dbSpecs field that
			// Execute uses.
			return string.Format(Resources.CodePackage1, dbSpecs.Packages[_packageId].PackageName);
		}
	}


	/// <summary>
	/// Creates a whole table from the captured database specs and the table id.
	/// </summary>
	internal sealed class CreateTable : IImpactStep
	{
		private readonly long _tableId;
		private readonly IDatabaseSpecs _dbSpecs;

		public CreateTable(long tableId, IDatabaseSpecs dbSpecs)
		{
			_tableId = tableId;
			_dbSpecs = dbSpecs;
		}

		public void Execute(ITransaction tx)
		{
			tx.CreateTable(_dbSpecs, _tableId, false);
		}

		public ImpactStepIcon Icon
		{
			get { return ImpactStepIcon.Create; }
		}

		public string GetDescription(ITransaction tx, IDatabaseSpecs dbSpecs)
		{
			return string.Format(Resources._0Create, dbSpecs.Tables[_tableId].FullName);
		}
	}

	/// <summary>
	/// Adds a foreign key. The referenced table's specs are kept alongside the key specs because
	/// CreateForeignKey takes both.
	/// </summary>
	internal sealed class CreateForeignKey : IImpactStep
	{
		private readonly long _tableId;
		private readonly IForeignKeySpecs _fkSpecs;
		/// <summary>
		/// Specs of the table the foreign key points to; Execute uses them, while GetDescription
		/// does not.
		/// </summary>
		private readonly ITableSpecs _foreignTbSpecs;

		public CreateForeignKey(long tableId, IForeignKeySpecs fkSpecs, ITableSpecs foreignTbSpecs)
		{
			_tableId = tableId;
			_fkSpecs = fkSpecs;
			_foreignTbSpecs = foreignTbSpecs;
		}

		public void Execute(ITransaction tx)
		{
			tx.GetTable(_tableId).CreateForeignKey(_fkSpecs, _foreignTbSpecs);
		}

		public ImpactStepIcon Icon
		{
			get { return ImpactStepIcon.Create; }
		}

		public string GetDescription(ITransaction tx, IDatabaseSpecs dbSpecs)
		{
			ITableSpecs tableSpecs = dbSpecs.Tables[_tableId];
			return string.Format(Resources._0AddForeignKey1, tableSpecs.FullName, _fkSpecs.Name);
		}
	}

	/// <summary>
	/// Copies a compiled binary described by BinarySpecs into the database.
	/// </summary>
	public sealed class CopyBinary : IImpactStep
	{
		private readonly BinarySpecs _specs;
		/// <summary>
		/// Used only to label the description; Execute does not pass it to the transaction.
		/// </summary>
		private readonly string _packageName;


		public CopyBinary(BinarySpecs specs, string packageName)
		{
			_packageName = packageName;
			_specs = specs;
		}

		public void Execute(ITransaction tx)
		{
			tx.CopyCompiled(_specs);
		}

		public ImpactStepIcon Icon
		{
			get { return ImpactStepIcon.Alter; }
		}

		public string GetDescription(ITransaction tx, IDatabaseSpecs dbSpecs)
		{
			return string.Format(Resources.Package0CopyLibrary1, _packageName, _specs.CompiledName);
		}
	}

	/// <summary>
	/// Deletes a compiled binary by its numeric id.
	/// </summary>
	public sealed class DeleteBinary : IImpactStep
	{
		private readonly long _compileId;

		public DeleteBinary(long compileId)
		{
			_compileId = compileId;
		}

		public void Execute(ITransaction tx)
		{
			tx.DeleteCompiled(_compileId);
		}

		public ImpactStepIcon Icon
		{
			get { return ImpactStepIcon.Drop; }
		}

		public string GetDescription(ITransaction tx, IDatabaseSpecs dbSpecs)
		{
			// No name is looked up, so the description shows the raw compile id, for example 42 is
			// formatted directly into Delete0.
			return string.Format(Resources.Delete0, _compileId);
		}
	}
}
