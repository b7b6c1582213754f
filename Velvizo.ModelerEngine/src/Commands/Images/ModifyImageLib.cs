/*
 * Applies a batch of image deletes, renames and inserts to one image library in a single
 * transaction, then recompiles that library. Execute first loads the library without image
 * binaries and replays the request on that in-memory copy. This catches invalid names, unknown or
 * clashing image numbers and duplicate names. Only if the replay passes are the same changes
 * written to the table, in the same order, and committed. Otherwise the transaction is rolled back
 * and the message is returned. The in-memory copy is used only for checking and is not written
 * back.
 */
using System.Collections.Generic;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Images;
using Velvizo.ModelerEngine.Modules;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Images
{
  public sealed class ModifyImageLib : ICommand
  {
    private readonly Service _service;
    /// <summary>
    /// Working copy set by ValidateRequest; the simulation steps change it, so ValidateRequest must
    /// run before them.
    /// </summary>
    private ImageLibTree _previous;
    public class RequestInfo
    {
      public long ImageLibId { get; set; }
      public List<ImageItemRecord> Insert { get; private set; }
      public List<int> Delete { get; private set; }
      public Dictionary<int, string> Rename { get; private set; }
      /// <summary>
      /// The collections are created here and their setters are private, so callers fill them in
      /// place.
      /// </summary>
      public RequestInfo()
      {
        this.Insert = new List<ImageItemRecord>();
        this.Delete = new List<int>();
        this.Rename = new Dictionary<int,string>();
      }
    }
    public RequestInfo Request { get; private set; }
    public class ResponseInfo : IResponse
    {
      public bool Success { get; set; }
      public string UserErrorMessage { get; set; }
    }
    public ResponseInfo Response { get; private set; }
    public IResponse GetResponse()
    {
      return this.Response;
    }
    internal ModifyImageLib(Service service)
    {
      this.Request = new RequestInfo();
      this.Response = new ResponseInfo();
      this._service = service;
    }
    public void Execute()
    {
      using (var db = this._service.OpenSolution())
      using (var tx = db.BeginTransaction())
      {
        string errorMessage;
        if (this.ValidateRequest(tx, out errorMessage))
        {
          this.ExecuteValidated(tx);
          this.Response.Success = true;
          tx.Commit();
        }
        else
        {
          this.Response.Success = false;
          this.Response.UserErrorMessage = errorMessage;
          tx.Rollback();
        }
      }
    }
    private bool ValidateRequest(ITransaction tx, out string errorMessage)
    {
      this._previous = ImageLibTree.LoadImageWithoutBinaries(tx.Parent, this.Request.ImageLibId);
      return this.SimulateChanges(out errorMessage);
    }
    private bool SimulateChanges(out string error)
    {
      // Deletes are replayed first so an image number freed by a delete can be reused. Deleting
      // image 3 and inserting a new image 3 passes, while renaming image 3 in the same request
      // fails because it no longer exists.
      SimulateDelete();
      // The first failing step leaves its message in error and later steps are skipped. Duplicate
      // names are checked only on the end state, so swapping the names of two images in one
      // request passes.
      return SimulateRename(out error) && SimulateInsert(out error) && this.VerifyDuplicateNames(out error);
    }
    private void SimulateDelete()
    {
      foreach (var id in this.Request.Delete)
      {
        this._previous.Images.Remove(id);
      }
    }
    private bool SimulateRename(out string error)
    {
      foreach (var newEntry in this.Request.Rename)
      {
        if (!Identifiers.Validate(newEntry.Value, out error))
        {
          return false;
        }
        ImageItemRecord existing;
        if (this._previous.Images.TryGetValue(newEntry.Key, out existing))
        {
          // Changes the loaded record only; the row is updated later by Rename.
          existing.Name = newEntry.Value;
        }
        else
        {
          error = $"Modified image {newEntry.Key} doesn't exist in library.";
          return false;
        }
      }
      error = "";
      return true;
    }
    private bool SimulateInsert(out string error)
    {
      foreach (var entry in this.Request.Insert)
      {
        if (!Identifiers.Validate(entry.Name, out error))
        {
          return false;
        }
        // The number must be free after the simulated deletes. Two inserts with the same number
        // also fail here, because the first was already added.
        if (this._previous.Images.ContainsKey(entry.ImageNbr))
        {
          error = $"Inserted image {entry.ImageNbr} already exists in library.";
          return false;
        }
        this._previous.Images.Add(entry.ImageNbr, entry);
      }
      error = "";
      return true;
    }
    private bool VerifyDuplicateNames(out string error)
    {
      var names = new HashSet<string>();
      foreach (var record in this._previous.Images.Values)
      {
        if (names.Contains(record.Name))
        {
          error = $"Image with name {record.Name} is duplicated in library.";
          return false;
        }
        names.Add(record.Name);
      }
      error = "";
      return true;
    }
    private void ExecuteValidated(ITransaction tx)
    {
      // Same order as the simulation, so the table ends in the state that was validated.
      Delete(tx);
      Rename(tx);
      Insert(tx);
      Compile(tx, Request.ImageLibId);
    }
    private void Delete(ITransaction tx)
    {
      var table = GetTableImages();
      foreach (int imageNbr in this.Request.Delete)
      {
        // Library id and image number together select the row.
        var keyCells = new Dictionary<int, Cell>
        {
          {1, this.Request.ImageLibId},
          {2, (int)imageNbr}
        };
        tx.GetTable(table).Editor.Delete(keyCells);
      }
    }
    private void Rename(ITransaction tx)
    {
      var table = GetTableImages();
      foreach (var entry in this.Request.Rename)
      {
        // The same two key cells plus the new name.
        var cells = new Dictionary<int, Cell>
        {
          {1, this.Request.ImageLibId},
          {2, (int)entry.Key},
          {3, entry.Value}
        };
        tx.GetTable(table).Editor.Update(cells);
      }
    }
    private void Insert(ITransaction tx)
    {
      foreach (var entry in this.Request.Insert)
      {
        // Each record writes its own row under the requested library id.
        entry.SaveInsert(tx, this.Request.ImageLibId);
      }
    }
    internal static void Compile(ITransaction tx, long imageLibId)
    {
      // Compiles inside the caller's transaction, stamped with the database's current time, so the
      // compiled result commits or rolls back together with the edits.
      var compiler = new CompilerBridge(tx.Parent.GetCurrentTimeStamp());
      compiler.AddObject(imageLibId);
      compiler.Compile(tx);
    }
    private static int GetTableImages()
    {
      return SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.ImageItem);
    }
  }
}
