/*
 * Picks one autocomplete source for a qualified name and appends its entries to the response list
 * shared by all delegated builders. Build checks three cases in order: the name of the module
 * being edited, which parses the request's unsaved source; a standard-library call; or a stored
 * object found by package and name. A stored object is then passed by type to a module, form,
 * table or image builder. TryGetObjectId is public and static so the table lookup in
 * ModuleAutocompleteBuilder can use it.
 */
namespace Velvizo.ModelerEngine.Code {

  using System;
  using System.Collections.Generic;
  using Database.Interfaces;
  using Velvizo.Execution.Server.Front;
  using Forms;

  /// <summary>
  /// Chooses the autocomplete source for a qualified name: the module being edited, a
  /// standard-library module, or a stored package object.
  /// </summary>
  internal sealed class ObjectAutocompleteBuilder {

    private readonly Front.Service _service;
    /// <summary>
    /// Supplies the id, name and unsaved source of the module being edited.
    /// </summary>
    private readonly Commands.Code.BuildAutocompleteList.RequestInfo _request;
    /// <summary>
    /// Its List is the one list that every delegated builder appends to, so entries from one Build
    /// call go after whatever it already holds.
    /// </summary>
    private readonly Commands.Code.BuildAutocompleteList.ResponseInfo _response;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public ObjectAutocompleteBuilder(Front.Service service, Commands.Code.BuildAutocompleteList.RequestInfo request, Commands.Code.BuildAutocompleteList.ResponseInfo response) {
      _service = service;
      _request = request;
      _response = response;
    }

    /// <summary>
    /// At most one of the three branches adds entries per call. packageId matters only for the
    /// stored-object lookup, and db reaches only the object loaders.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Build(IConnection db, Velvizo.Execution.Compiling.Deployment.Common.Descriptor descriptor, long packageId) {
      // The module being edited is matched by name first, so its unsaved source is used even if a
      // stored object has the same name.
      if (descriptor.ModuleName == _request.ModuleName)
        LoadThisModulePublicMembers();
      else {
        // Standard-library names are tried before stored objects, so a package object with a
        // standard-library name gets no entries here.
        if (StandardLibraryBuilder.IsStandardLibraryCall(descriptor))
          LoadStandardLibraryFunctions(descriptor);
        else {
          long objectId;
          UserObjectType type;
          // When no row matches, or the object's type has no entry type, nothing is added and no
          // error is raised.
          if (TryGetObjectId(_service, packageId, descriptor.ModuleName, out objectId, out type))
            LoadObjectPublicMembers(db, objectId, type);
        }
      }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void LoadStandardLibraryFunctions(Velvizo.Execution.Compiling.Deployment.Common.Descriptor descriptor) {
      var builder = (new StandardLibraryBuilder(descriptor));
      builder.Build(_response.List);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void LoadObjectPublicMembers(IConnection db, long objectId, UserObjectType type) {
      // Object types not listed here add nothing.
      if (type == UserObjectType.Module)
        LoadModuleMembers(db, objectId);
      else if (type == UserObjectType.Form)
        LoadFormMembers(db, objectId);
      else if (type == UserObjectType.Table)
        LoadTableMembers(db, objectId);
      else if (type == UserObjectType.ImageLib)
        LoadImages(db, objectId);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void LoadThisModulePublicMembers() {
      // A new builder per call appends to the shared list, but its duplicate-name set covers only
      // this one parse.
      var builder = (new ModuleAutocompleteBuilder(_service, _response.List));
      // Only the package id and name are read from the solution for this module id; the members
      // come from the request's source text.
      builder.LoadPublicFromSource(_request.ModuleId, _request.ModuleName, _request.Source);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static bool TryGetObjectId(Front.Service service, long packageId, string objectName, out long objectId, out UserObjectType type) {
      // Opens its own connection rather than taking one from the caller, so static callers without
      // a connection can use it.
      using (var db = service.OpenSolution()) {
        var table = (Transport.SolutionDbBuilder.GetTableId(Transport.SolutionDbBuilder.TablesEnum.Object));
        using (var cursor = (db.CreateCursor(table, Transport.SolutionDbBuilder.IndexesEnum.ObjectLocator, 1))) {
          // Both later reads rely on ObjectId and Type lying within this field range.
          cursor.Specs.AddFieldRange(Transport.SolutionDbBuilder.ObjectFields.ObjectId, Transport.SolutionDbBuilder.ObjectFields.Type);
          cursor.Specs.AddEqualCondition(Transport.SolutionDbBuilder.ObjectFields.Package, packageId);
          cursor.Specs.AddEqualCondition(Transport.SolutionDbBuilder.ObjectFields.Name, objectName);
          cursor.Open();
          // Only the first row matching package and name is used.
          if (cursor.Next()) {
            cursor.Read(Transport.SolutionDbBuilder.ObjectFields.ObjectId, out objectId);
            int userObjectType;
            cursor.Read(Transport.SolutionDbBuilder.ObjectFields.Type, out userObjectType);
            // Casting an int to an enum never throws, even for a value with no named member;
            // GetEntryType then decides whether the object counts.
            type = (UserObjectType)userObjectType;
            // False for a type with no autocomplete entry type, while objectId and type are still
            // set to the row's values.
            return Commands.Code.BuildAutocompleteList.GetEntryType(type) != AutocompleteEntryType.None;
          } else {
            // Out parameters must be set on every path; zero and None mark that nothing was found.
            objectId = 0;
            type = UserObjectType.None;
            return false;
          }
        }
      }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void LoadModuleMembers(IConnection db, long moduleId) {
      var builder = (new ModuleAutocompleteBuilder(_service, _response.List));
      builder.LoadPublicModuleMembers(db, moduleId);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void LoadFormMembers(IConnection db, long formId) {
      var builder = (new ModuleAutocompleteBuilder(_service, _response.List));
      builder.LoadPublicFormMembers(db, formId);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void LoadTableMembers(IConnection db, long tableId) {
      // The table builder gets only the shared list and the id, and reads through the caller's
      // connection.
      var builder = (new Tables.TableAutocompleteBuilder(_response.List, tableId));
      builder.LoadTableMembers(db);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void LoadImages(IConnection db, long imageLibId) {
      // Images are loaded through the same connection that Build received.
      var builder = (new ImageAutocompleteBuilder(_response.List, imageLibId));
      builder.LoadImages(db);
    }
  } // class ObjectAutocompleteBuilder

} // namespace Velvizo.ModelerEngine.Code
