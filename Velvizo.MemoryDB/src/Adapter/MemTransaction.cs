/*
 * Runs schema changes against in-memory storage as reversible commands. Each forward command is
 * applied at once, and both its undo command and the command itself are queued. Commit runs each
 * queued command's extra commit steps in order. Rollback replays the undo commands newest first.
 * Both clear the queues, tell the owning connection the transaction closed, and mark this object
 * closed.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using Velvizo.MemoryDB.Commands;
using Velvizo.MemoryDB.Storage;
using System.Collections.Generic;
using System.Diagnostics;

namespace Velvizo.MemoryDB.Adapter
{
   internal sealed class MemTransaction : ITransaction
   {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      readonly MemConnection dt;

      public MemConnection MemParent => dt;
      
      readonly DataStorage _storage;      
      readonly List<ICommand> _rollbackList;
      readonly List<IForwardCommand> _commitList;

      public MemTransaction(MemConnection parent)
      {
         dt = parent;
         _storage = MemParent.Storage;   
         _rollbackList = new List<ICommand>();
         _commitList = new List<IForwardCommand>();
      }

      public IConnection Parent => MemParent;

      bool _closed;

      public void Commit()
      {
         VerifyOpenTransaction();
         foreach (IForwardCommand item in _commitList) item.CommitExtraSteps(MemParent.Storage);
         _commitList.Clear();
         _rollbackList.Clear();
         MemParent.CloseTransaction();
         _closed = true;
      }
      
      void VerifyOpenTransaction()
      {
         // Once Commit or Rollback has run, calling either one again throws.
         if (_closed) throw new MemoryDbException("Tentannto commit or rollback re-used closed transaction object");
      }

      public void Rollback()
      {
         VerifyOpenTransaction();
         RollbackInternal();
      }

      #region storage

      void RollbackInternal()
      {
         // Undo commands run in reverse order, so later changes are undone first. For example, if
         // a table is created and then renamed, the rename is undone before the table is dropped.
         for (int k = _rollbackList.Count - 1; k >= 0; k--)
         {
            ICommand command = _rollbackList[k];
            command.Execute(MemParent.Storage);
         }
         _rollbackList.Clear();
         _commitList.Clear();
         MemParent.CloseTransaction();
         _closed = true;
      }

      public void ExecuteCommand(IForwardCommand cmd)
      {
         // The undo command is built before Execute because it must read the state the command is
         // about to change. If Execute throws, nothing is queued.
         ICommand undo = cmd.GetRollbackCommand(_storage);
         cmd.Execute(_storage);
         _rollbackList.Add(undo);
         _commitList.Add(cmd);
      }

      #endregion

      #region Metadata operations

      public void CreatePackage(IDatabaseSpecs dbSpecs, long packageId)
      {
         IPackageSpecs package = dbSpecs.Packages[packageId];
         CreatePackage cmd = new CreatePackage(packageId, package.PackageName);
         ExecuteCommand(cmd);
      }

      public void DropPackage(long packageId)
      {
         DropPackage cmd = new DropPackage(packageId);
         ExecuteCommand(cmd);
      }

      public void RenamePackage(long packageId, string newName)
      {
         RenamePackage cmd = new RenamePackage(packageId, newName);
         ExecuteCommand(cmd);
      }

      public ITable CreateTable(IDatabaseSpecs dbSpecs, long tableId, bool includeFKs)
      {
         ITableSpecs newTable = dbSpecs.Tables[tableId];
         if (!includeFKs)
         {
            // A copy is made before the foreign keys are cleared, so the specs held by dbSpecs
            // keep their keys.
            newTable = newTable.GetCopy();
            newTable.ClearForeignKeys();
         }
         CreateTableCommand cmd = new CreateTableCommand(newTable);
         ExecuteCommand(cmd);
         // Returns a wrapper over the table that was just created in storage.
         return GetTable(tableId);
      }

      public void DropTable(long tableId)
      {
         DropTableCommand cmd = new DropTableCommand(tableId);
         ExecuteCommand(cmd);
      }

      public void MoveTable(long tableId, long newPackageId)
      {
         MoveTableCommand cmd = new MoveTableCommand(tableId, newPackageId);
         ExecuteCommand(cmd);
      }

      public void RenameTable(long tableId, string newName)
      {
         RenameTableCommand cmd = new RenameTableCommand(tableId, newName);
         ExecuteCommand(cmd);
      }

      public void CopyCompiled(BinarySpecs specs)
      {
         CopyCompiledCommand cmd = new CopyCompiledCommand(specs);
         ExecuteCommand(cmd);
      }

      public void DeleteCompiled(long compileId)
      {
         DropCompiledCommand cmd = new DropCompiledCommand(compileId);
         ExecuteCommand(cmd);
      }

      #endregion

      public ITable GetTable(long tableId)
      {
         DataTable src = _storage.GetTable(tableId);
         // Each call builds a new wrapper bound to this transaction.
         MemTable table = new MemTable(this, src);
         return table;
      }

      public void Dispose()
      {
         // Any changes still queued are undone here. After Commit the queues are empty, so nothing
         // is reverted.
         RollbackInternal();
      }
   }
}
