/*
 * Carries an edit of an existing object's name and description, checks it against the solution,
 * then writes it and recompiles the object within one transaction. Validate should run first: it
 * confirms the object exists and that the new name is allowed, valid and free in its package.
 * SaveUpdate writes the changed fields and then recompiles only this object.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Modules;
using Velvizo.ModelerEngine.Transport;
using System;

namespace Velvizo.ModelerEngine.Solution
{
   public sealed class UpdateObjectRequest
   {
      public long Id { get; set; }
      public string Name { get; set; }
      public string Description { get; set; }

      public bool Validate(IConnection db, out string errorMessage)
      {
         string currentName;
         long packageId;
         if (!CreateObjectRequest.GetObjectData(db, Id, out currentName, out packageId))
         {
            errorMessage = Messages.ObjectNotFoundError;
            return false;
         }
         // Checks run in order, and the first failure sets errorMessage and stops; a missing
         // object is reported before any name problem.
         if (!CreateObjectRequest.ValidateReservedObjectName(Name, out errorMessage))
            return false;
         if (!Identifiers.IsValidName(Name))
         {
            errorMessage = Messages.InvalidObjectName;
            return false;
         }
         // Keeping the current name is allowed, because otherwise the object's own row would count
         // as a duplicate.
         if (currentName != Name && !CreateObjectRequest.NameAvailable(db, packageId, Name))
         {
            errorMessage = Messages.DuplicateObjectName;
            return false;
         }
         // On success errorMessage is empty rather than null.
         errorMessage = "";
         return true;
      }

      internal void SaveUpdate(Velvizo.Database.Interfaces.ITransaction tx)
      {
         SaveObjectRecord(tx);
         Recompile(tx);
      }

      internal void SaveObjectRecord(ITransaction tx)
      {
         // The keys are object-table field numbers: 1 is the id, 5 the name, 7 the modification
         // time, 8 the description and 9 an upper-cased copy of the name. Name must not be null
         // here because ToUpperInvariant is called on it.
         var newValues = new System.Collections.Generic.Dictionary<int, Cell>
         {
            { 1, Id},
            { 5, Name},
            { 7, DateTime.UtcNow},
            { 8, Description},
            { 9, Name.ToUpperInvariant()}
         };
         long objectsTable = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);
         ((IEditor)tx.GetTable(objectsTable).Editor).Update(newValues);
      }

      void Recompile(ITransaction tx)
      {
         // The compiler gets the timestamp of the transaction's parent and only this object's id,
         // so compiling runs in the same transaction as the record update.
         CompilerBridge compiler = new CompilerBridge(tx.Parent.GetCurrentTimeStamp());
         compiler.AddObject(this.Id);
         compiler.Compile(tx);
      }

      /// <summary>
      /// Copies only the editable fields from a loaded record, so a request can start from the
      /// object's current values.
      /// </summary>
      public void CopyFrom(ObjectRecord record)
      {
         Id = record.Id;
         Name = record.Name;
         Description = record.Description;
      }
   }
}
