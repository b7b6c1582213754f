/*
 * Collects autocomplete entries for the public constants and functions of one module or form. Each
 * public Load method gets source text, either read by id or passed in, plus the object record that
 * supplies the package id and name. ParseModule then parses that text, gathers the public names
 * into a sorted set and appends them to the results list given to the constructor. Each parse
 * starts a new set, so repeated calls add separate sorted runs to one list and keep any name that
 * occurs in more than one module. The static TryGetTableId resolves a descriptor to a table object
 * id.
 */
namespace Velvizo.ModelerEngine.Code {
  using System.Collections.Generic;
  using Database.Interfaces;
  using Modules;

  internal sealed class ModuleAutocompleteBuilder {

    private readonly Front.Service _service;
    private readonly List<AutocompleteEntry> _results;
    /// <summary>
    /// Replaced on every ParseModule call. It is keyed by identifier, so a name that is both a
    /// public constant and a public function yields only one entry.
    /// </summary>
    private SortedDictionary<string, AutocompleteEntryType> _set;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public ModuleAutocompleteBuilder(Front.Service service, List<AutocompleteEntry> results) {
      _service = service;
      _results = results;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void LoadPublicModuleMembers(IConnection db, long moduleId) {
      var source = (ModuleRecord.ReadCodeOnly(db, moduleId));
      var record = (Solution.ObjectRecord.LoadFromSolution(db, moduleId));
      ParseModule(record.PackageId, record.PackageName, moduleId, record.Name, source);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void LoadPublicFormMembers(IConnection db, long formId) {
      var source = (Forms.FormRecord.ReadCodeOnly(db, formId));
      var record = (Solution.ObjectRecord.LoadFromSolution(db, formId));
      ParseModule(record.PackageId, record.PackageName, formId, record.Name, source);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void LoadPublicFromSource(long moduleId, string moduleName, string source) {
      using (var db = _service.OpenSolution()) {
        var record = (Solution.ObjectRecord.LoadFromSolution(db, moduleId));
        ParseModule(record.PackageId, record.PackageName, moduleId, moduleName, source);
      }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void ParseModule(long packageId, string packageName, long moduleId, string moduleName, string source) {
      // A fresh set keeps names from an earlier parse from being appended a second time to
      // _results.
      _set = new SortedDictionary<string, AutocompleteEntryType>();
      Velvizo.Execution.SyntaxTree.Blocks.Module module;
      var parser = (new Velvizo.Execution.Parsing.Parser(packageId, packageName, moduleId, moduleName, new Velvizo.Execution.Parsing.Language()));
      parser.ParseModule(source, out module);
      // Order matters: constants go in first, so a public function sharing a constant's identifier
      // is dropped and the entry stays a Constant.
      AddConstants(module);
      AddFunctions(module);
      PrintSet();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void AddFunctions(Velvizo.Execution.SyntaxTree.Blocks.Module module) {
      foreach (var function in module.Functions.Values) {
        // Non-public functions are skipped. The ContainsKey check stops Add from throwing
        // ArgumentException on a repeated identifier.
        if (function.Public)
          if (!_set.ContainsKey(function.Identifier))
            _set.Add(function.Identifier, AutocompleteEntryType.Function);
      }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void AddConstants(Velvizo.Execution.SyntaxTree.Blocks.Module module) {
      foreach (var constant in module.Constants.Values) {
        if (constant.Public)
          if (!_set.ContainsKey(constant.Identifier))
            _set.Add(constant.Identifier, AutocompleteEntryType.Constant);
      }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static bool TryGetTableId(Front.Service service, long currentPackageId, Velvizo.Execution.Compiling.Deployment.Common.Descriptor descriptor, out long tableId) {
      if (string.IsNullOrEmpty(descriptor.PackageName))
        return TryGetTableId(service, currentPackageId, descriptor.ModuleName, out tableId);
      long packageId;
      if (Commands.Code.BuildAutocompleteList.GetPackageId(service, descriptor.PackageName, out packageId))
        return TryGetTableId(service, packageId, descriptor.ModuleName, out tableId);
      tableId = 0;
      return false;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool TryGetTableId(Front.Service service, long packageId, string tableName, out long tableId) {
      Velvizo.Execution.Server.Front.UserObjectType type;
      // True only if the object exists and its type is Table. A non-table object gives false, with
      // tableId left as TryGetObjectId wrote it.
      return (ObjectAutocompleteBuilder.TryGetObjectId(service, packageId, tableName, out tableId, out type))
          && type == Velvizo.Execution.Server.Front.UserObjectType.Table;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void PrintSet() {
      // The SortedDictionary yields keys in its default string comparer's order. The entries go
      // after whatever _results already holds.
      foreach (var entry in _set)
        _results.Add(new AutocompleteEntry(entry.Key, entry.Value));
    }
  } // class ModuleAutocompleteBuilder

} // namespace Velvizo.ModelerEngine.Code
