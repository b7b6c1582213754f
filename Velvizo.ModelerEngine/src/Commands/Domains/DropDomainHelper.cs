/*
 * Removes a domain from the solution database, but only when no field refers to it.
 * ValidateRequest runs FieldUsingDomain and refuses the drop if any field matches, putting the
 * matching fields into the error message. ExecuteValidated first reads the domain's definition id.
 * It then deletes the domain's rows from the Domain, Dependency, Compiled and Object tables, and
 * finally deletes the CategoryValue and FieldDefinition rows keyed by that definition id. The
 * definition id is read first because the next step passes the Domain table, which holds that id,
 * to DeleteRecords.
 */
using System;
using System.Collections.Generic;
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Commands.Solution;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Domains
{
	internal sealed class DropDomainHelper : IDropHelper
	{
		private readonly long _domainId;

		public DropDomainHelper(long domainId)
		{
			_domainId = domainId;
		}

		public bool CodeOnlyConsumers => false;

		public bool ValidateRequest(IConnection db, out string errorMessage)
		{
			var consumerFields = FieldUsingDomain(db, _domainId);
			if (consumerFields.Count > 0)
			{
				// DropObject.ObjectListToString builds the refusal text from the consumer list,
				// using "field" as the label for the items.
				errorMessage = DropObject.ObjectListToString(consumerFields, "field");
				return false;
			}

			// The success path still has to assign the out parameter, so it sets an empty message.
			errorMessage = "";
			return true;
		}

		/// <summary>
		/// Returns a list of fields using the domain.
		/// </summary>
		public static List<string> FieldUsingDomain(IConnection db, long domainId)
		{
			var result = new List<string>();
			long fieldTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Field);
			// Select Tables.Name, Fields.Name
			// from   Tables, Fields
			// Where  Fields.DomainId = @domainId
			// And    Tables.Id = Fields.TableId
			string tableName = null, fieldName = null;
			// The equality condition on domainId filters the Field table to the fields of this
			// domain, and the foreign key chain brings in the names that are read back as
			// positions 1 and 2.
			using (ICursor cursor = db.CreateCursor(fieldTableId, 2, 6))
			{
				cursor.Specs.AddField(3);
				cursor.Specs.AddEqualCondition(6, domainId);
				cursor.Specs.BaseView
					.AddForeignKey(ApiKeys.FieldTable.TableId, 1)
						.AddForeignKey(ApiKeys.TableTable.PackageId, 1)
						.Fields.Add(5);
				cursor.Open();
				while (cursor.Next())
				{
					cursor.Read(1, out tableName);
					cursor.Read(2, out fieldName);
					// Each match becomes "field of table", so a field Amount in table Orders gives
					// "Amount of Orders". If no field uses the domain, the list comes back empty.
					result.Add(fieldName + " of " + tableName);
				}
			}
			return result;
		}

		public void ExecuteValidated(ITransaction tx)
		{
			int definitionId = GetDefinitionId(tx);
			DeleteDomainRecords(tx);
			DeleteDefinition(tx, definitionId);
		}

		/// <summary>
		/// Returns the definition id of the domain.
		/// </summary>
		private int GetDefinitionId(ITransaction tx)
		{
			long domainTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Domain);
			// Select DefinitionId
			// from   Domains
			// Where  ObjectId = @domainId
			int dId = 0;
			using (ICursor cursor = tx.Parent.CreateCursor(domainTableId, 0, 1))
			{
				cursor.Specs.AddField(2);
				cursor.Specs.AddEqualCondition(1, _domainId);
				cursor.Open();
				// The domain row must exist before its definition id is read, so the lookup goes
				// through CursorNextRequired with the domain id.
				CommonTools.CursorNextRequired(cursor, "TFDD001", _domainId);
				cursor.Read(1, out dId);
				return dId;
			}
		}

		/// <summary>
		/// Deletes all records in the various definition tables related to the type definition.
		/// </summary>
		internal static void DeleteDefinition(ITransaction tx, int definitionId)
		{
			var tableList = new List<SolutionDbBuilder.TablesEnum>
				{
					SolutionDbBuilder.TablesEnum.CategoryValue,
					SolutionDbBuilder.TablesEnum.FieldDefinition
				};
			DropObject.DeleteRecords(tx, tableList, definitionId);
		}

		private void DeleteDomainRecords(ITransaction tx)
		{
			var tableList = new List<SolutionDbBuilder.TablesEnum>
				{
					SolutionDbBuilder.TablesEnum.Domain,
					SolutionDbBuilder.TablesEnum.Dependency,
					SolutionDbBuilder.TablesEnum.Compiled,
					SolutionDbBuilder.TablesEnum.Object
				};
			DropObject.DeleteRecords(tx, tableList, _domainId);
		}
	}
}
