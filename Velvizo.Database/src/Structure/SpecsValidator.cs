/*
 * Checks a whole database schema and stops at the first rule that fails, putting its message in
 * errorMessage. A database check validates packages, then each table. A table check runs its own
 * rules, then its fields, indexes, primary key, foreign keys and autonumber rule, in that order.
 * The index and primary-key spec classes call back into these overloads from their IsValid
 * methods. Later checks rely on earlier ones having passed: the autonumber rule relies on field
 * ids already being positive, and self-referencing foreign keys read a primary key that was
 * validated just before.
 */
using Velvizo.Extensibility.Operation;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.Database.Structure
{
	/// <summary>
	/// Stateless checks. Each method returns the first rule that fails, in a fixed order, and sets
	/// errorMessage to "" on success.
	/// </summary>
	internal sealed class SpecsValidator
	{
		/// <summary>
		/// Upper limit, inclusive, for field, index and foreign-key names. A 30-character name
		/// passes and a 31-character name fails.
		/// </summary>
		public const int MaxNameLength = 30;

		/// <summary>
		/// The checks run in a fixed order, so a field that breaks several rules reports only the
		/// first. For example, a non-numeric AutoNumber field with Decimals 2 fails on the decimals
		/// rule and never reaches the AutoNumber type rule.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsValid(IFieldSpecs field, out string errorMessage)
		{
			// The order matters. Later checks read field.Name.Length, which requires IsValidName
			// to have passed first.
			if (field.Id <= 0)
			{
				errorMessage = string.Format(Resources.FieldIdMissing_, field.Name);
				return false;
			}
			else if (!Identifiers.IsValidName(field.Name))
			{
				errorMessage = string.Format(Resources.InvalidFieldName_, field.Name) + " " + Resources.QuickGuide;
				return false;
			}
			else if (field.Name.Length > MaxNameLength)
			{
				errorMessage = string.Format(Resources.FieldNameMaxLengthWarning_WarnMaxLngthNumber, field.Name, MaxNameLength.ToString());
				return false;
			}
			else if (field.MaxLength < 0)
			{
				errorMessage = string.Format(Resources.MaxLengthNegative_, field.Name);
				return false;
			}
			else if ((field.DataType == DBDataTypes.DBTypeNumeric) && (field.MaxLength <= 0))
			{
				errorMessage = string.Format(Resources.FloatMaxLenNegative_, field.Name);
				return false;
			}
			else if (field.Decimals < 0)
			{
				errorMessage = string.Format(Resources.DecimalsNegative_, field.Name);
				return false;
			}
			else if ((field.Decimals > 0) && (field.DataType != DBDataTypes.DBTypeNumeric))
			{
				errorMessage = string.Format(Resources.DecimalsNonZErrorMessage_, field.Name);
				return false;
			}
			else if ((field.Decimals > 0) && (field.AutoNumber))
			{
				errorMessage = string.Format(Resources.DecimalAutoNumberField_, field.Name);
				return false;
			}
			else if ((field.AutoNumber) && (field.DataType != DBDataTypes.DBTypeNumeric))
			{
				errorMessage = string.Format(Resources.AutoNumNotLongOmitDefault_, field.Name);
				return false;
			}
			else
			{
				errorMessage = "";
				return true;
			}
		}

		/// <summary>
		/// The &amp;&amp; stops after the first failure, so when packages fail, the package message
		/// is what the caller receives and no table is examined.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsValid(IDatabaseSpecs specs, out string errorMessage)
		{
			// Packages are checked before tables, because table validation looks up each table's
			// PackageId in Packages.
			return IsValidPackages(specs, out errorMessage) && IsValidTables(specs, out errorMessage);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool IsValidTables(IDatabaseSpecs specs, out string errorMessage)
		{
			// The set holds only the tables seen so far. If two tables share a FullName, the
			// second one is reported, and the first has already been fully validated.
			HashSet<string> fullNames = new();
			foreach (ITableSpecs table in specs.Tables.Values)
			{
				// The check is by FullName, so tables with the same name in different packages do
				// not clash.
				if (fullNames.Contains(table.FullName))
				{
					errorMessage = string.Format(Resources.DuplicateGroupname_, table.FullName) + Resources.NamesCantRepeat;
					return false;
				}
				fullNames.Add(table.FullName);

				// The first table that fails stops the loop, and its message is returned
				// unchanged. Tables after it are not checked.
				if (!table.IsValid(specs, out errorMessage))
				{
					return false;
				}
			}
			errorMessage = "";
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool IsValidPackages(IDatabaseSpecs specs, out string errorMessage)
		{
			// The default string comparer is used, so package names that differ only in letter
			// case count as different.
			HashSet<string> names = new();
			foreach (IPackageSpecs package in specs.Packages.Values)
			{
				string packageName = package.PackageName;
				// Identifiers.Validate writes the error text itself when a package name is
				// rejected.
				if (!Identifiers.Validate(packageName, out errorMessage))
				{
					return false;
				}
				if (names.Contains(packageName))
				{
					errorMessage = string.Format(Resources.DuplicateGroupname_, packageName);
					return false;
				}
				names.Add(packageName);
			}
			errorMessage = "";
			return true;
		}

		/// <summary>
		/// The key's own shape is checked first, in the order fields present, positive Id, valid
		/// name, length. Only then are its fields matched against the target table.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsValid(IForeignKeySpecs specs, ITableSpecs tableSpecs, IDatabaseSpecs databaseSpecs,
			out string errorMessage)
		{
			// An empty field list is rejected before the name checks run.
			if (specs.Fields.Count == 0)
			{
				errorMessage = string.Format(Resources.NoFieldsForeignKey_Name, tableSpecs.FullName, specs.Name);
				return false;
			}
			else if (specs.Id <= 0)
			{
				errorMessage = string.Format(Resources.Forgot0orNegativeId_ForeignKeyTable, specs.Name, tableSpecs.FullName);
				return false;
			}
			else if (!Identifiers.IsValidName(specs.Name))
			{
				errorMessage = string.Format(Resources.ForeignKeyInvalid_Fmt, specs.Name, tableSpecs.FullName);
				errorMessage += " " + Resources.QuickGuide;
				return false;
			}
			else if (specs.Name.Length > MaxNameLength)
			{
				errorMessage = string.Format(Resources.ForeignKeyNameMaxLengthWarning_WarnMaxLenNr, specs.Name,
					MaxNameLength.ToString());
				return false;
			}
			return VerifyFields(specs, tableSpecs, databaseSpecs, out errorMessage);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool VerifyFieldsForeignKey(IForeignKeySpecs specs, ITableSpecs tableSpecs, ITableSpecs foreignTable,
			out string errorMessage)
		{
			// The foreign key's fields pair with the target primary key's positions by index. For
			// example, Fields[1] maps to PrimaryKey.Positions[1].
			if (specs.Fields.Count != foreignTable.PrimaryKey.Positions.Count)
			{
				errorMessage = string.Format(Resources.ForeignKeyN_FieldTblT_MustHaveSameF_NrAsPrimaryKeyTableT_,
					specs.Name, tableSpecs.FullName, foreignTable.FullName);
				return false;
			}
			// Each source field may appear only once in the key. The existence check comes first,
			// so fieldSpecs is already set when the duplicate message is built.
			HashSet<int> fieldIds = new();
			for (int i = 0; i < specs.Fields.Count; i++)
			{
				int fieldId = specs.Fields[i];
				int foreignFieldId = foreignTable.PrimaryKey.Positions[i].FieldId;
				if (!tableSpecs.Fields.TryGetValue(fieldId, out IFieldSpecs fieldSpecs))
				{
					errorMessage = string.Format(Resources._ForeignKeyN_FieldTheFollowingFieldIdDoesNorExistInTheTable_,
						specs.Name, tableSpecs.FullName);
					return false;
				}
				if (fieldIds.Contains(fieldId))
				{
					errorMessage = string.Format(Resources._ForeignKeyNC_FieldIncludesFieldC_Twice, specs.Name, fieldSpecs.Name);
					return false;
				}
				fieldIds.Add(fieldId);
				// The indexer assumes the target primary key refers to an existing field. That
				// table's own primary-key validation checks this.
				IFieldSpecs foreignFieldSpecs = foreignTable.Fields[foreignFieldId];
				// The types are compared pair by pair, so Fields[i] must match the type of the
				// target's key field at position i.
				if (!foreignFieldSpecs.IsSameType(fieldSpecs))
				{
					errorMessage = string.Format(Resources.ForeignKeyN_FieldT_FieldC_TypeIsNotTheSameAField_InTableT,
						new object[] { specs.Name, tableSpecs.FullName, fieldSpecs.Name, foreignFieldSpecs.Name, foreignTable.FullName });
					return false;
				}
			}
			errorMessage = "";
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool VerifyFields(IForeignKeySpecs specs, ITableSpecs tableSpecs, IDatabaseSpecs databaseSpecs,
			out string errorMessage)
		{
			// A TableTo of 0 means the key refers to its own table.
			if (specs.TableTo == 0)
			{
				// A self-referencing key is paired with this table's own primary key. Table
				// validation checks that key in ValidPrimaryKey before it reaches
				// ValidForeignKeys.
				return VerifyFieldsForeignKey(specs, tableSpecs, tableSpecs, out errorMessage);
			}
			// TableTo is used as a key into the Tables dictionary. A non-zero id with no entry
			// there fails with a general message that names neither the key nor the table.
			if (!databaseSpecs.Tables.TryGetValue(specs.TableTo, out ITableSpecs foreignTable))
			{
				errorMessage = Resources.NoTableForForeignKey;
				return false;
			}
			return VerifyFieldsForeignKey(specs, tableSpecs, foreignTable, out errorMessage);
		}

		/// <summary>
		/// Only the field's existence in the table is checked. Descending is not examined.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsValid(IIndexPositionSpecs specs, ITableSpecs tableSpecs, out string errorMessage)
		{
			if (!tableSpecs.Fields.ContainsKey(specs.FieldId))
			{
				errorMessage = Resources.IndexFieldDoesntExist;
				return false;
			}
			errorMessage = "";
			return true;
		}

		/// <summary>
		/// An index with no positions is rejected here, before ValidatePositions, which would
		/// otherwise loop over nothing and succeed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsValid(IIndexSpecs specs, ITableSpecs tableSpecs, out string errorMessage)
		{
			if (specs.Id <= 0)
			{
				errorMessage = Resources.IndexIdZeroOrNegative;
				return false;
			}
			else if (!Identifiers.IsValidName(specs.Name))
			{
				errorMessage = Resources.IndexNameInvalid;
				return false;
			}
			else if (specs.Name.Length > MaxNameLength)
			{
				errorMessage = string.Format(Resources.IndexNameMaxLengthWarning_WarnMaxLenNr, specs.Name,
					MaxNameLength.ToString());
				return false;
			}
			else if (specs.Positions.Count <= 0)
			{
				errorMessage = Resources.IndexDoesNotContainPositions;
				return false;
			}
			return ValidatePositions(specs, tableSpecs, out errorMessage);
		}

		/// <summary>
		/// The first position whose field is missing returns IndexFieldDoesntExist, and positions
		/// after it are not checked.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidatePositions(IIndexSpecs specs, ITableSpecs tableSpecs, out string errorMessage)
		{
			foreach (IIndexPositionSpecs position in specs.Positions)
			{
				if (!position.IsValid(tableSpecs, out errorMessage))
				{
					return false;
				}
			}
			errorMessage = "";
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsValid(IPrimaryKeySpecs specs, ITableSpecs tableSpecs, out string errorMessage)
		{
			// Checking that the position exists must come before the Fields indexer, which would
			// throw for an unknown id. Any failure is replaced by a primary-key-specific message.
			foreach (IIndexPositionSpecs position in specs.Positions)
			{
				if (!position.IsValid(tableSpecs, out errorMessage))
				{
					errorMessage = Resources.PrimKeyPositionInvalid;
					return false;
				}
				else if (tableSpecs.Fields[position.FieldId].AllowNulls)
				{
					errorMessage = Resources.PrimKeyFieldAllowsNull;
					return false;
				}
			}
			// An empty primary key is rejected only after the loop, which then has nothing to
			// check.
			if (specs.Positions.Count <= 0)
			{
				errorMessage = Resources.PrimKeyGreaterThanZeroPositions;
				return false;
			}
			errorMessage = "";
			return true;
		}

		/// <summary>
		/// The rules are checked in sequence, and each returns on failure with its own message.
		/// Fields are checked before the autonumber rule, which depends on field ids being
		/// positive.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsValid(ITableSpecs specs, IDatabaseSpecs databaseSpecs, out string errorMessage)
		{
			// Only a null or empty name is rejected here. The table name goes through no
			// identifier or length check in this method.
			if (string.IsNullOrEmpty(specs.Name))
			{
				errorMessage = Resources.TablenameIsMissing;
				return false;
			}
			else if (!databaseSpecs.Packages.ContainsKey(specs.PackageId))
			{
				errorMessage = string.Format(Resources.UnknownPackageN_Table_, specs.FullName);
				return false;
			}
			else if (!CheckDuplicates(specs, out errorMessage))
			{
				return false;
			}
			else if (!ValidFields(specs, out errorMessage))
			{
				return false;
			}
			else if (!ValidIndexes(specs, out errorMessage))
			{
				return false;
			}
			else if (!ValidPrimaryKey(specs, out errorMessage))
			{
				return false;
			}
			else if (!ValidForeignKeys(specs, databaseSpecs, out errorMessage))
			{
				return false;
			}
			else if (!ValidAutonumber(specs, out errorMessage))
			{
				return false;
			}
			// errorMessage already holds "" at this point, because ValidAutonumber, the last call
			// above, set it on success.
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidAutonumber(ITableSpecs specs, out string error)
		{
			// 0 means that no AutoNumber field has been found yet.
			int autonumberFieldId = 0;
			foreach (IFieldSpecs field in specs.Fields.Values)
			{
				if (field.AutoNumber)
				{
					// A field id is greater than 0 here, because ValidFields already rejected ids
					// of 0 or less.
					if (autonumberFieldId > 0)
					{
						error = Resources.OnlyOneAutoNumber;
						return false;
					}
					autonumberFieldId = field.Id;
				}
			}
			// An AutoNumber field must be the whole primary key. With AutoNumber field 5, a key of
			// (5) passes, but (5, 7) or (7) fails.
			if (autonumberFieldId > 0)
			{
				if (specs.PrimaryKey.Positions.Count != 1 || specs.PrimaryKey.Positions[0].FieldId != autonumberFieldId)
				{
					error = Resources.AutoNumNotInPrimKey;
					return false;
				}
			}
			error = "";
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool CheckDuplicates(ITableSpecs specs, out string errorMessage)
		{
			// Fields, indexes and foreign keys share one namespace. A field and an index called
			// "Code" clash, and the comparison is case-sensitive.
			HashSet<string> names = new();
			// Field names are added first, then index names, then foreign-key names, so a clash is
			// reported against the later entry. For example, an index named like a field is
			// reported by the index loop.
			foreach (IFieldSpecs field in specs.Fields.Values)
			{
				if (names.Contains(field.Name))
				{
					errorMessage = string.Format(Resources._TableHasDuplicateDefinitionsFor_, specs.Name, field.Name);
					return false;
				}
				names.Add(field.Name);
			}
			foreach (IIndexSpecs index in specs.Indexes.Values)
			{
				if (names.Contains(index.Name))
				{
					errorMessage = string.Format(Resources._TableHasDuplicateDefinitionsFor_, specs.Name, index.Name);
					return false;
				}
				names.Add(index.Name);
			}
			foreach (IForeignKeySpecs foreignKey in specs.ForeignKeys.Values)
			{
				if (names.Contains(foreignKey.Name))
				{
					errorMessage = string.Format(Resources._TableHasDuplicateDefinitionsFor_, specs.Name, foreignKey.Name);
					return false;
				}
				names.Add(foreignKey.Name);
			}
			names.Clear();
			errorMessage = "";
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidFields(ITableSpecs specs, out string errorMessage)
		{
			// Fields are checked in the order the Fields dictionary enumerates its values, and the
			// first failing field's message is returned.
			foreach (IFieldSpecs field in specs.Fields.Values)
			{
				if (!field.IsValid(out errorMessage))
				{
					return false;
				}
			}
			errorMessage = "";
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidIndexes(ITableSpecs specs, out string errorMessage)
		{
			// Each index validates against this table through its own IsValid, and the first
			// failure ends the loop.
			foreach (IIndexSpecs index in specs.Indexes.Values)
			{
				if (!index.IsValid(specs, out errorMessage))
				{
					return false;
				}
			}
			errorMessage = "";
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidPrimaryKey(ITableSpecs specs, out string errorMessage)
		{
			// The primary key checks that its fields exist and do not allow nulls, and that it has
			// at least one position.
			return specs.PrimaryKey.IsValid(specs, out errorMessage);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidForeignKeys(ITableSpecs specs, IDatabaseSpecs databaseSpecs,
			out string errorMessage)
		{
			// Each foreign key also receives the database specs, so that it can resolve TableTo to
			// another table.
			foreach (IForeignKeySpecs foreignKey in specs.ForeignKeys.Values)
			{
				if (!foreignKey.IsValid(specs, databaseSpecs, out errorMessage))
				{
					return false;
				}
			}
			errorMessage = "";
			return true;
		}
	}
}
