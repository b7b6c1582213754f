/*
 * Drops a solution object by id. It first reads the object's type, builds the matching
 * IDropHelper, and checks both the Dependency table and the helper's own rules. Then, in the same
 * transaction, it removes the object's dependency rows, lets the helper delete the type-specific
 * records, and logs the drop in the DroppedObject table. Any validation failure rolls back and
 * returns a user message. The static members CreateHelper, DeleteObjectRecords, DeleteRecords and
 * ObjectListToString are also used from outside, for example by DropFolderHelper.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Server.Front;
using Velvizo.ModelerEngine.Commands.Domains;
using Velvizo.ModelerEngine.Forms;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Images;
using Velvizo.ModelerEngine.Modules;
using Velvizo.ModelerEngine.Recursos;
using Velvizo.ModelerEngine.Styles;
using Velvizo.ModelerEngine.Tables;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Solution
{
  public sealed class DropObject : ICommand
  {
    /// <summary>
    /// Limits how many consumer names ObjectListToString writes before it appends a single overflow
    /// line.
    /// </summary>
    public const int MaxRowsMessage = 5;
    public const string MoreLine = "(more...)";

    readonly Service _service;

    readonly RequestInfo _request = new RequestInfo();
    readonly ResponseInfo _response = new ResponseInfo();

    internal DropObject( Service service )
    {
      _service = service;
    }

    public RequestInfo Request { get { return _request; } }
    public ResponseInfo Response { get { return _response; } }

// Public API

    public void Execute()
    {
      using( var db = _service.OpenSolution() )
      using( var tx = db.BeginTransaction() )
      {
        IDropHelper helper;
        string errorMessage;

        // helper is only used when validation succeeds; on failure it may be null or partly
        // checked.
        if( ValidateRequest( tx, out helper, out errorMessage ) )
        {
          ExecuteValidated( tx, helper );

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

// Dispatch

    // Averigua el tipo del objeto y retorna info del objeto
    bool GetObjectInfo( ITransaction tx, out UserObjectType objectType )
    {
      long tableId = SolutionDbBuilder.GetTableId( SolutionDbBuilder.TablesEnum.Object );

      using( var crs = tx.Parent.CreateCursor( tableId, 0, 1 ) )
      {
        int type;

        crs.Specs.AddField( 2 );
        crs.Specs.AddEqualCondition( 1, (long?)( Request.ObjectId ) );

        crs.Open();

        if( crs.Next() )
        {
          crs.Read( 1, out type );
          objectType = (UserObjectType)type;
          return true;
        }
        else
        {
          objectType = 0;
          return false;
        }
      }
    }

    bool ValidateRequest( ITransaction tx, out IDropHelper helper, out string errorMessage )
    {
      UserObjectType objectType;

      // An id with no Object row fails before any helper is created.
      if( !GetObjectInfo( tx, out objectType ) )
      {
        helper = null;
        errorMessage = Textos.Error_18628;
        return false;
      }

      helper = CreateHelper( objectType, Request.ObjectId );

      // The shared dependency check runs before the type-specific check, so a consumer list
      // message takes precedence over the helper's message.
      if( !VerifyDependencies( tx.Parent, helper, out errorMessage ) )
        return false;

      return helper.ValidateRequest( tx.Parent, out errorMessage );
    }

    bool VerifyDependencies( IConnection db, IDropHelper helper, out string error )
    {
      // Helpers reporting CodeOnlyConsumers skip the Dependency table scan entirely.
      if( helper.CodeOnlyConsumers )
      {
        error = ""; // Ok
        return true;
      }
      else
        return ValidateDependencies( db, out error );
    }

    internal static IDropHelper CreateHelper( UserObjectType type, long id )
    {
      switch( type )
      {
        case UserObjectType.Folder: return new DropFolderHelper( id );
        case UserObjectType.Domain: return new DropDomainHelper( id );
        case UserObjectType.Table: return new DropTableHelper( id );
        case UserObjectType.Module: return new DropModuleHelper( id );
        case UserObjectType.Style: return new DropStyleHelper( id );
        case UserObjectType.Form: return new DropFormHelper( id );

        // Any type not listed above must be ImageLib; the value is passed to CheckExpectedValue
        // before an image-library helper is returned.
        default:
          Extensibility.Operation.Cell.CheckExpectedValue( UserObjectType.ImageLib, type );
          return new DropImageLibHelper( id );
      } // switch
    }

    bool ValidateDependencies( IConnection db, out string errorMessage )
    {
      List<string> list;

      GatherObjectConsumers( db, out list );

      return ProcessDependencyList( out errorMessage, list );
    }

    /// <summary>
    /// Scans Dependency rows whose Provider_FK equals ObjectId and follows foreign keys to read the
    /// owner name and the consumer's name. Each entry is built as name, a dot, then owner name, so
    /// consumer "Orders" owned by "Sales" becomes "Orders.Sales".
    /// </summary>
    void GatherObjectConsumers( IConnection db, out List<string> list )
    {
      list = new List<string>();

      long tableId = SolutionDbBuilder.GetTableId( SolutionDbBuilder.TablesEnum.Dependency );

      using( var crs = db.CreateCursor( tableId, 1, 6 ) )
      {
        crs.Specs.AddFieldRange( 1, 2 );
        crs.Specs.AddEqualCondition( 2, (long?)( Request.ObjectId ) ); // Provider_FK

        var view = crs
          .Specs
          .BaseView
          .AddForeignKey( "ox9", 1 )
          .AddForeignKey( "oxB", 1 );
        view.AddField( 5 );
        view.AddForeignKey( "owU", 1 ).AddField( 2 ); // Object::Name

        crs.Open();

        string ownerName, name;

        while( crs.Next() )
        {
          // Positions 1 and 2 are the range added first; positions 3 and 4 are the fields added
          // afterwards through the view, in that order.
          crs.Read( 3, out ownerName );
          crs.Read( 4, out name );
          string path = name + '.' + ownerName;
          list.Add( path );
        } // while
      } // using
    }

    /// <summary>
    /// Any consumer at all blocks the drop; the message lists them under the Error_18624 header.
    /// </summary>
    static bool ProcessDependencyList( out string errorMessage, List<string> list )
    {
      if( list.Count > 0 )
      {
        errorMessage = ObjectListToString( list, Textos.Error_18624 );
        return false;
      }
      else
      {
        errorMessage = ""; // Ok
        return true;
      }
    }

    /// <summary>
    /// Writes the header, then at most MaxRowsMessage entries, one per line. For 7 entries: header,
    /// entries 0 to 4, then an Error_18749 line. For exactly 5 entries, no extra line is added.
    /// </summary>
    public static string ObjectListToString( List<string> list, string header )
    {
      var sb = new StringBuilder();

      sb.AppendLine( header );

      for( int i = Math.Min( MaxRowsMessage, list.Count ), e = 0; e < i; e++ )
        sb.AppendLine( list[e] );

      if( list.Count > MaxRowsMessage )
        sb.AppendLine( Textos.Error_18749 );

      return sb.ToString();
    }

// Common Parts

    void ExecuteValidated( ITransaction tx, IDropHelper helper )
    {
      // Dependency rows for the object are cleared before the helper deletes the object's own
      // records.
      var dropper = new DependencyDropper( tx, Request.ObjectId );
      dropper.Run();

      helper.ExecuteValidated( tx );
      MarkDroppedObject( tx );
    }

    /// <summary>
    /// Records the dropped object id with the connection's timestamp in the DroppedObject table.
    /// </summary>
    void MarkDroppedObject( ITransaction tx )
    {
      DateTime now = tx.Parent.GetCurrentTimeStamp();

      long tableId = SolutionDbBuilder.GetTableId( SolutionDbBuilder.TablesEnum.DroppedObject );

      var cellsByKey = new System.Collections.Generic.Dictionary<int, Extensibility.Operation.Cell>
     {
       { 1, Request.ObjectId },
       { 2, now }
     };

      long recordId;
      tx.GetTable( tableId ).Editor.Insert( cellsByKey, out recordId );
    }

    /// <summary>
    /// Deletes the rows of the given table whose key column 1 equals objectId. It is used both for
    /// type-specific tables and for the Object table.
    /// </summary>
    static internal void DeleteObjectRecords( ITransaction tx, SolutionDbBuilder.TablesEnum table, long objectId )
    {
      long tableId = SolutionDbBuilder.GetTableId( table );

      var cellsByKey = new System.Collections.Generic.Dictionary<int, Extensibility.Operation.Cell>
     {
       { 1, objectId }
     };

      tx.GetTable( tableId ).Editor.Delete( cellsByKey );
    }

    public IResponse GetResponse()
    {
      return Response;
    }

// Auxiliares

    static internal void DeleteRecords( ITransaction tx, List<SolutionDbBuilder.TablesEnum> tables, long id )
    {
      foreach( var table in tables )
      {
        DeleteObjectRecords( tx, table, id );
      }
    }

    public class RequestInfo
    {
      public long ObjectId { get; set; }
    }

    public class ResponseInfo : IResponse
    {
      public bool Success { get; set; }
      public string UserErrorMessage { get; set; }
    }
  }
}
