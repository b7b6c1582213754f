/*
 * Fills a response's List with the autocomplete entries for a package. It reads every object row
 * of that package from the solution's object table, keeps rows whose type maps to an entry type,
 * and adds each name with the given prefix in front. A non-empty prefix also adds five fixed
 * library module names. The entries are gathered in a sorted set and then appended in key order
 * after whatever the list already holds.
 */
namespace Velvizo.ModelerEngine.Code {

  using System.Collections.Generic;
  using Database.Interfaces;
  using Commands.Code;

  internal sealed class PackageAutocompleteBuilder {

    private readonly Front.Service _service;
    private readonly BuildAutocompleteList.ResponseInfo _response;
    private SortedDictionary<string, AutocompleteEntryType> _set;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public PackageAutocompleteBuilder(Front.Service service, BuildAutocompleteList.ResponseInfo response) {
      _service = service;
      _response = response;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Populate(long packageId, string prefix) {
      _set = new SortedDictionary<string, AutocompleteEntryType>();
      PopulatePackageMembers(packageId, prefix);
      // The library names are added only when a prefix is given, and they are added as they are,
      // without the prefix.
      if (!string.IsNullOrEmpty(prefix))
        PopulateStandardLibrary();
      foreach (var entry in _set)
        _response.List.Add(new AutocompleteEntry(entry.Key, entry.Value));
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void PopulatePackageMembers(long packageId, string prefix) {
      var table = (Transport.SolutionDbBuilder.GetTableId(Transport.SolutionDbBuilder.TablesEnum.Object));
      using (var db = _service.OpenSolution()) {
        // PopulateRow reads column 1 as the type and column 2 as the name, which matches the order
        // of the AddField calls below. Reordering those calls means changing the indexes there
        // too.
        using (var cursor = (db.CreateCursor(table, Transport.SolutionDbBuilder.IndexesEnum.Default, 0))) {
          cursor.Specs.AddField(Transport.SolutionDbBuilder.ObjectFields.Type);
          cursor.Specs.AddField(Transport.SolutionDbBuilder.ObjectFields.Name);
          // Limits the scan to objects owned by packageId.
          cursor.Specs.AddEqualCondition(Transport.SolutionDbBuilder.ObjectFields.Package, packageId);
          cursor.Open();
          while (cursor.Next())
            PopulateRow(prefix, cursor);
        }
      }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void PopulateRow(string prefix, Database.Interfaces.ICursor cursor) {
      int type;
      cursor.Read(1, out type);
      // Object types that map to None are skipped before their name is read.
      var entryType = BuildAutocompleteList.GetEntryType((Velvizo.Execution.Server.Front.UserObjectType)type);
      if (entryType != AutocompleteEntryType.None)
      {
        string name;
        cursor.Read(2, out name);
        // For example, prefix "Pkg." and name "Orders" become the key "Pkg.Orders". Keys must be
        // unique, because Add throws ArgumentException on a repeated key.
        _set.Add(prefix + name, entryType);
      }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void PopulateStandardLibrary() {
      // These keys also go through Add, so each must differ from every prefixed package name
      // already in the set.
      _set.Add("Text", AutocompleteEntryType.Module);
      _set.Add("Binary", AutocompleteEntryType.Module);
      _set.Add("Record", AutocompleteEntryType.Module);
      _set.Add("Environment", AutocompleteEntryType.Module);
      _set.Add("Convert", AutocompleteEntryType.Module);
    }
  } // class PackageAutocompleteBuilder

} // namespace Velvizo.ModelerEngine.Code
