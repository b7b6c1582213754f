/*
 * Looks up a stored image by a text identifier and returns its bytes and image type. Execute
 * normalizes and parses the identifier, finds the named package, then an object in that package
 * which must be an image library, then the image named by the tail inside it. Every failing step
 * yields the same "Image not found." message with Success left false. It only reads and opens no
 * transaction.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Images;
using Velvizo.ModelerEngine.Solution;

namespace Velvizo.ModelerEngine.Commands.Images
{
  public sealed class ResolveImage : ICommand
  {
    private readonly Service _service;
    /// <summary>
    /// Not created by the constructor; the caller must assign it before Execute.
    /// </summary>
    public RequestRecord Request { get; set; }
    public sealed class RequestRecord
    {
      public string Identifier { get; set; }
    }
    public ResponseRecord Response { get; private set; }
    public sealed class ResponseRecord : IResponse
    {
      public byte[] ImageData { get; set; }
      public CompiledImageType ImageType { get; set; }
      public bool Success { get; set; }
      public string UserErrorMessage { get; set; }
    }
    public IResponse GetResponse()
    {
      return this.Response;
    }

    internal ResolveImage(Service service)
    {
      this.Response = new ResponseRecord();
      this._service = service;
    }
    public void Execute()
    {
      using (var db = this._service.OpenSolution())
      {
        Descriptor descriptor;
        PackageRecord package;
        long libraryId;
        ImageItemRecord imageRecord;
        // Checks run in order and stop at the first failure, so each lookup uses only values the
        // earlier ones produced. An identifier with no tail is rejected before any lookup in the
        // solution.
        if (string.IsNullOrEmpty(this.Request.Identifier)
          || !ParseDescriptor(this.Request.Identifier, out descriptor)
          || string.IsNullOrEmpty(descriptor.Tail)
          || !PackageRecord.TryReadFromSolution(db, descriptor.PackageName, out package)
          || !GetLibrary(db, package.Id, descriptor.ModuleName, out libraryId)
          || !ImageItemRecord.TryGetRecord(db, libraryId, descriptor.Tail, out imageRecord))
        {
          this.Response.UserErrorMessage = "Image not found.";
          return;
        }

        this.Response.Success = true;
        this.Response.ImageData = imageRecord.Data;
        this.Response.ImageType = imageRecord.Type;
      }
    }
    private bool ParseDescriptor(string identifier, out Descriptor descriptor)
    {
      // Dashes and slashes are both turned into dots, so "a-b/c" and "a.b.c" resolve alike. The
      // "$$" prefix is added before parsing, so the first name is the package.
      return Descriptor.TryParse("$$" + identifier.Replace('-', '.').Replace('/', '.'), out descriptor);
    }
    private bool GetLibrary(IConnection db, long packageId, string name, out long libraryId)
    {
      ObjectRecord libraryRec;
      if (ObjectRecord.TryLoadFromSolution(db, packageId, name, out libraryRec)
        && libraryRec.ObjectType == Velvizo.Execution.Server.Front.UserObjectType.ImageLib)
      {
        libraryId = libraryRec.Id;
        return true;
      }
      libraryId = 0;
      return false;
    }
  }
}
