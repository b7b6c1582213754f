/*
 * Drop rules for a folder object. A folder may only be dropped when no row in the Object table
 * points to it through column 4; dropping it deletes its rows from the Folder and Object tables by
 * its id. CodeOnlyConsumers is false, so DropObject also checks the Dependency table before
 * calling this helper.
 */
using System;
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Modules;
using Velvizo.ModelerEngine.Recursos;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Solution
{
  internal sealed class DropFolderHelper : IDropHelper
  {
    readonly long _folderId;

    public DropFolderHelper( long folderId )
    {
      _folderId = folderId;
    }

    public bool CodeOnlyConsumers { get { return false; } }

    public bool ValidateRequest( IConnection db, out string errorMessage )
    {
      if( !IsEmptyFolder( db ) )
      {
        // At least one object still refers to this folder, so the drop is refused.
        errorMessage = Textos.Error_21004;
        return false;
      }

      errorMessage = ""; // Ok
      return true;
    }

    public void ExecuteValidated( ITransaction tx )
    {
      // The folder-specific row is deleted before the generic object row that shares its id.
      DropObject.DeleteObjectRecords( tx, SolutionDbBuilder.TablesEnum.Folder, _folderId );
      DropObject.DeleteObjectRecords( tx, SolutionDbBuilder.TablesEnum.Object, _folderId );
    }

    bool IsEmptyFolder( IConnection db )
    {
      long tableId = SolutionDbBuilder.GetTableId( SolutionDbBuilder.TablesEnum.Object );

      // Any single matching row is enough to decide, so only field 1 is requested and at most one
      // Next call is made.
      using( var crs = db.CreateCursor( tableId, 2, 1 ) )
      {
        crs.Specs.AddField( 1 );
        crs.Specs.AddEqualCondition( 4, (long?)( _folderId ) );

        crs.Open();

        // Si encontró una fila, no está vacía.
        return !crs.Next();
      } // using
    }
  }
}
