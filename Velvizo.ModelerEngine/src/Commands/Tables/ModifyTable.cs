/*
 * Applies a front-end edit to a modeled table that is already stored in the solution database: the
 * table's name and object data, its fields, primary key, indexes and foreign keys. Execute opens a
 * connection and a transaction, then validates the request against the stored table. Only if
 * validation passes does it rewrite the records, commit and report success; otherwise it rolls
 * back and returns the error message. Validation builds stub specs from the request and refuses a
 * primary-key change while any foreign key refers to this table. The stored TableInfo read during
 * validation is passed on as the baseline for deciding which fields are new, changed or dropped.
 */
namespace Velvizo.ModelerEngine.Commands.Tables
{
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using Velvizo.Execution;
using Velvizo.ModelerEngine.Commands.Solution;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Tables;
using Velvizo.ModelerEngine.Transport;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using static ErrorMessages;

  // This command allows the front program to modify the name of a modeled table,
  // modify the name and properties of its fields, and modify its primary key, indexes and foreign keys.
  public sealed class ModifyTable : ICommand
  {
    /// <summary>
    /// Used only to open a fresh solution connection in Execute and ValidateOnly.
    /// </summary>
    private readonly Service _service;

    /// <summary>
    /// Request and Response are created once with the command; callers fill Request before calling
    /// Execute and read Response afterwards.
    /// </summary>
    private readonly RequestInfo _request = new RequestInfo();
    public RequestInfo Request { [MethodImpl(MethodImplOptions.NoInlining)] get { return _request; } }
    private readonly ResponseInfo _response = new ResponseInfo();
    public ResponseInfo Response { [MethodImpl(MethodImplOptions.NoInlining)] get { return _response; } }

    // INTERNAL
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal ModifyTable(Service service)
    {
      _service = service;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute()
    {
      using (IConnection db = _service.OpenSolution())
      {
        using (ITransaction tx = db.BeginTransaction())
        {
          // Validation runs inside the transaction, before any write, so a rejected request leaves
          // nothing to undo except the empty transaction.
          if (ValidateRequest(db, out TableInfo current, out string errorMessage))
          {
            ExecuteValidated(tx, current);
            Response.Success = true;
            tx.Commit();
          }
          else
          {
            Response.Success = false;
            Response.UserErrorMessage = errorMessage;
            tx.Rollback();
          }
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ValidateOnly(out string errorMessage)
    {
      // Opens a connection but no transaction, and discards the stored table read during
      // validation, because nothing is written here.
      using (IConnection db = _service.OpenSolution())
      {
        return ValidateRequest(db, out TableInfo current, out errorMessage);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool ValidateRequest(IConnection db, out TableInfo current, out string errorMessage)
    {
      long modelTableId = Request.ObjectInfo.Id;
      // The stored table is read only after the object data passes its own check; on failure
      // current is null, which callers never use because false is returned.
      if (!Request.ObjectInfo.Validate(db, out errorMessage))
      {
        current = null;
        return false;
      }
      current = TableInfoReader.ReadTable(db, modelTableId);
      // The stored name is discarded: the stub specs use the requested name with the stored
      // namespace and description.
      GetObjectNames.GetObjectData(db, Request.ObjectInfo.Id, out string _, out long namespaceId, out string description);
      // Short-circuit chain: stub specs must build, then be valid, and the foreign-key lookup runs
      // only when the primary key actually changed.
      return CreateTable.BuildStubDatabaseSpecs(db, modelTableId, Request.ObjectInfo.Name, namespaceId,
        description, Request.TableInfo, out IDatabaseSpecs dbSpecs, out ITableSpecs tableSpecs, out errorMessage)
        && tableSpecs.IsValid(dbSpecs, out errorMessage)
        && (!PrimaryKeyModified(current, tableSpecs)
            || CanModifyPrimaryKey(db, modelTableId, out errorMessage));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool PrimaryKeyModified(TableInfo currentSpecs, ITableSpecs newSpecs)
    {
      // Comparing counts first keeps the positional loop in range. Example: current key of 2
      // fields and new key of 3 fields returns true without indexing.
      if (currentSpecs.PrimaryKeyPositions.Count != newSpecs.PrimaryKey.Positions.Count)
        return true;
      else
        return PrimaryKeyPositionModified(currentSpecs, newSpecs);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool PrimaryKeyPositionModified(TableInfo currentSpecs, ITableSpecs newSpecs)
    {
      // Order matters: current fields [2, 1] against new [1, 2] differ at position 1, so the key
      // counts as modified.
      for (int position = 1; position <= currentSpecs.PrimaryKeyPositions.Count; position++)
      {
        int nbrPrev = currentSpecs.PrimaryKeyPositions[position - 1];
        int nbrNew = newSpecs.PrimaryKey.Positions[position - 1].FieldId;
        if (nbrPrev != nbrNew)
          return true;
      }
      return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool CanModifyPrimaryKey(IConnection db, long modelTableId, out string errorMessage)
    {
      // The model table cannot be referenced by another model table via a foreign key.
      long fkeyTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.ForeignKey);
      // Stays 0 unless a matching foreign key is found, in which case it receives the value read
      // from the cursor.
      int fkeyNbr = 0;
      // maxRows 1 is enough: a single referencing foreign key already rejects the change.
      using (ICursor fkey = db.CreateCursor(fkeyTableId, indexId: 1, maxRows: 1))
      {
        const int fkeyPosition = 1;
        const int fkeyModelTableId = 3;
        fkey.Specs.AddField(fkeyPosition);
        fkey.Specs.AddField(fkeyModelTableId);
        // Matches foreign-key records whose fourth column holds this table's id.
        fkey.Specs.AddEqualCondition(4, modelTableId);
        fkey.Open();
        if (fkey.Next())
        {
          fkey.Read(fkeyPosition, out fkeyNbr);
          // The looked-up name fills the user-facing message; namespace and description are
          // discarded.
          string fkeyTableName = TableInfoReader.GetTableName(db, fkeyNbr, out long _, out string _);
          errorMessage = string.Format(MODIFY_TABLE_USED_BY_FOREIGN_KEY, fkeyTableName);
          return false;
        }
        errorMessage = "";
        return true;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ExecuteValidated(ITransaction tx, TableInfo current)
    {
      long modelTableId = Request.ObjectInfo.Id;
      // Order of steps: object and table records first, then added or changed fields, then the
      // key, index and foreign-key records rebuilt from the request, and only then are removed
      // fields deleted. Compilation and dependency saving come last, once every record reflects
      // the request.
      UpdateObjectRecord(tx);
      UpdateTableRecord(tx);
      AddModifyFields(tx, current);
      ModifyPrimaryKey(tx);
      UpdateIndexes(tx);
      UpdateForeignKeys(tx);
      DropFields(tx, current);
      ModelerEngine.Modules.CompilerBridge.CompileSingleObject(tx, modelTableId);
      CreateTable.SaveDependencies(tx, modelTableId, Request.TableInfo);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateObjectRecord(ITransaction tx)
    {
      Request.ObjectInfo.SaveUpdate(tx);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateTableRecord(ITransaction tx)
    {
      // The stored last field number becomes a high-water mark. Example: stored 7 with requested
      // fields 3, 5, 9 gives 9; requested 3, 5 keeps 7, so dropping fields never lowers it.
      int lastFieldNbr = GetLastFieldNbr(tx, Request.ObjectInfo.Id);
      foreach (int fieldNbr in Request.TableInfo.Fields.Keys)
      {
        if (fieldNbr > lastFieldNbr)
          lastFieldNbr = fieldNbr;
      }
      // Column 1 is the table id and column 2 the last field number; the whole record is handed to
      // the table editor's Update.
      Dictionary<int, Extensibility.Operation.Cell> newRecord = new Dictionary<int, Extensibility.Operation.Cell>
      {
        [1] = Request.ObjectInfo.Id,
        [2] = lastFieldNbr
      };
      long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Table);
      tx.GetTable(tableId).Editor.Update(newRecord);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private int GetLastFieldNbr(ITransaction tx, long modelTableId)
    {
      long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Table);
      using (ICursor cursor = tx.Parent.CreateCursor(tableId, indexId: 0, maxRows: 1))
      {
        const int lastFieldNbrPos = 2;
        cursor.Specs.AddField(lastFieldNbrPos);
        cursor.Specs.AddEqualCondition(1, modelTableId);
        cursor.Open();
        // Returns 0 when no record exists for the table.
        int lastFieldNbr = 0;
        if (cursor.Next())
          cursor.Read(1, out lastFieldNbr);
        return lastFieldNbr;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void AddModifyFields(ITransaction tx, TableInfo current)
    {
      foreach (TableInfo.FieldInfo field in Request.TableInfo.Fields.Values)
      {
        // Fields are matched by number, not name, so a renamed field with the same number is
        // treated as modified rather than as a drop plus an add.
        if (current.Fields.ContainsKey(field.FieldNbr))
        {
          // Unchanged fields are skipped, so only differing fields cause writes.
          if (!field.IsEqualTo(current.Fields[field.FieldNbr]))
            ModifyField(tx, Request.ObjectInfo.Id, field);
        }
        else
          CreateTable.CreateField(tx, Request.ObjectInfo.Id, field);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ModifyField(ITransaction tx, long modelTableId, TableInfo.FieldInfo field)
    {
      // The field record is saved before any old definition is deleted, so the record no longer
      // refers to the definition when it is removed.
      long? previousDefId = GetPreviousFieldDefId(tx, modelTableId, field.FieldNbr);
      long? fieldDefId = UpdateFieldDefinition(tx, field, previousDefId);
      UpdateFieldRecord(tx, modelTableId, field, fieldDefId);
      // Deletion happens only when a definition existed and the new id differs. Example: previous
      // 42 with no definition in the request gives null, so the record is saved with null and 42
      // is deleted; previous 42 with a definition updates 42 in place and nothing is deleted.
      if (previousDefId.HasValue && (fieldDefId != previousDefId))
        DeleteFieldDefinition(tx, previousDefId.Value);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateFieldRecord(ITransaction tx, long modelTableId, TableInfo.FieldInfo field, long? fieldDefId)
    {
      // Columns 1 and 2 identify the field record; the remaining columns carry its properties, and
      // column 5 holds the definition id, possibly null.
      Dictionary<int, Extensibility.Operation.Cell> record = new Dictionary<int, Extensibility.Operation.Cell>()
      {
        [1] = modelTableId,
        [2] = field.FieldNbr,
        [3] = field.Name,
        [4] = (int)field.DefinitionType,
        [5] = fieldDefId,
        [6] = field.DomainId,
        [7] = field.AllowNulls,
        [8] = field.AutoNumber,
        [9] = field.AutoStart
      };
      long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Field);
      tx.GetTable(tableId).Editor.Update(record);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DeleteFieldDefinition(ITransaction tx, long previousDefId)
    {
      // Category values are removed before the definition record that shares the same id.
      DeleteTableRecords(tx, previousDefId, SolutionDbBuilder.TablesEnum.CategoryValue);
      DeleteTableRecords(tx, previousDefId, SolutionDbBuilder.TablesEnum.FieldDefinition);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private long? UpdateFieldDefinition(ITransaction tx, TableInfo.FieldInfo field, long? previousDefId)
    {
      // Three cases: no definition in the request gives null; no previous definition saves a new
      // record and returns its id; otherwise the previous record is updated and its id reused.
      if (field.FieldDefinition == null)
        return null;
      else if (!previousDefId.HasValue)
        return field.FieldDefinition.SaveAsNewRecord(tx);
      else
      {
        field.FieldDefinition.SaveUpdate(tx, previousDefId.Value);
        return previousDefId;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private long? GetPreviousFieldDefId(ITransaction tx, long modelTableId, int fieldNbr)
    {
      long fieldId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Field);
      long? previousDefId = null;
      using (ICursor cursor = tx.Parent.CreateCursor(fieldId, indexId: 0, maxRows: 1))
      {
        const int fieldDefPosition = 5;
        cursor.Specs.AddField(fieldDefPosition);
        // Table id and field number together select the single field record.
        cursor.Specs.AddEqualCondition(1, modelTableId);
        cursor.Specs.AddEqualCondition(2, fieldNbr);
        cursor.Open();
        cursor.Next();
        // Reads back the single column requested in Specs, the definition id, which may be null.
        cursor.Read(1, out previousDefId);
        return previousDefId;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ModifyPrimaryKey(ITransaction tx)
    {
      // The primary key is replaced wholesale: all stored position records for this table are
      // removed, then recreated from the request.
      DeleteTableRecords(tx, Request.ObjectInfo.Id, SolutionDbBuilder.TablesEnum.PrimaryKeyPosition);
      CreateTable.CreatePrimaryKeyRecords(tx, Request.ObjectInfo.Id, Request.TableInfo);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DeleteTableRecords(ITransaction tx, long recordId, SolutionDbBuilder.TablesEnum table)
    {
      long tableId = SolutionDbBuilder.GetTableId(table);
      // The key passed to Delete sets only column 1 to recordId; callers pass a table id, or a
      // definition id for field definitions.
      Dictionary<int, Extensibility.Operation.Cell> record = new Dictionary<int, Extensibility.Operation.Cell>()
      {
        [1] = recordId
      };
      tx.GetTable(tableId).Editor.Delete(record);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateIndexes(ITransaction tx)
    {
      // Positions are removed before the index records themselves, then all indexes are recreated
      // from the request.
      DeleteTableRecords(tx, Request.ObjectInfo.Id, SolutionDbBuilder.TablesEnum.IndexPosition);
      DeleteTableRecords(tx, Request.ObjectInfo.Id, SolutionDbBuilder.TablesEnum.Index);
      CreateTable.CreateIndexesRecords(tx, Request.ObjectInfo.Id, Request.TableInfo);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateForeignKeys(ITransaction tx)
    {
      long modelTableId = Request.ObjectInfo.Id;
      // Same replace-all pattern as indexes: positions first, then foreign-key records, then
      // recreation from the request.
      DeleteTableRecords(tx, modelTableId, SolutionDbBuilder.TablesEnum.ForeignKeyPosition);
      DeleteTableRecords(tx, modelTableId, SolutionDbBuilder.TablesEnum.ForeignKey);
      CreateTable.CreateForeignKeysRecords(tx, modelTableId, Request.TableInfo);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DropFields(ITransaction tx, TableInfo current)
    {
      // Iterates the stored fields, so only fields that existed before and are absent from the
      // request are dropped.
      foreach (int fieldNbr in current.Fields.Keys)
      {
        if (!Request.TableInfo.Fields.ContainsKey(fieldNbr))
          DropIndividualField(tx, Request.ObjectInfo.Id, fieldNbr);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DropIndividualField(ITransaction tx, long modelTableId, int fieldNbr)
    {
      // Table id plus field number address exactly one field record.
      Dictionary<int, Extensibility.Operation.Cell> record = new Dictionary<int, Extensibility.Operation.Cell>()
      {
        [1] = modelTableId,
        [2] = fieldNbr
      };
      long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Field);
      tx.GetTable(tableId).Editor.Delete(record);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public IResponse GetResponse()
    {
      // Returns the same ResponseInfo instance that Execute filled.
      return Response;
    }

    //// MEMBER CLASSES /////////////////////

    public class RequestInfo
    {
      private UpdateObjectRequest _objectInfo = new UpdateObjectRequest();
      /// <summary>
      /// Created with the request; the setter is private, so callers fill the existing object
      /// rather than replacing it.
      /// </summary>
      public UpdateObjectRequest ObjectInfo { [MethodImpl(MethodImplOptions.NoInlining)] get { return _objectInfo; } [MethodImpl(MethodImplOptions.NoInlining)] private set { _objectInfo = value; } }

      private TableInfo _tableInfo = new TableInfo();
      /// <summary>
      /// Defaults to an empty TableInfo; its Fields keys are the field numbers compared against the
      /// stored table.
      /// </summary>
      public TableInfo TableInfo { [MethodImpl(MethodImplOptions.NoInlining)] get { return _tableInfo; } [MethodImpl(MethodImplOptions.NoInlining)] set { _tableInfo = value; } }
    }

    public class ResponseInfo : IResponse
    {
      private bool _success;
      public bool Success { [MethodImpl(MethodImplOptions.NoInlining)] get { return _success; } [MethodImpl(MethodImplOptions.NoInlining)] set { _success = value; } }

      private string _userErrorMessage;
      /// <summary>
      /// Set only on the failure path of Execute; a successful run leaves any earlier value
      /// untouched.
      /// </summary>
      public string UserErrorMessage { [MethodImpl(MethodImplOptions.NoInlining)] get { return _userErrorMessage; } [MethodImpl(MethodImplOptions.NoInlining)] set { _userErrorMessage = value; } }
    }
  }
}
