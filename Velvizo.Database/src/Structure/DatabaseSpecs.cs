/*
 * Describes a database's structure: a name, a collation name, and two dictionaries keyed by id,
 * one for packages and one for table specs. Packages and tables are added and dropped by id.
 * GetCopy deep-copies them, and IsEqualTo compares the names first and then looks up each package
 * and table by id in the other specs. Validation is handed to SpecsValidator.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.Database.Structure
{
  [System.Serializable]
  internal sealed class DatabaseSpecs : IDatabaseSpecs
  {
    /// <summary>
    /// Keyed by each table's Id. Tables returns this same dictionary as read-only, so a caller
    /// holding it sees later adds and drops.
    /// </summary>
    private readonly Dictionary<long, ITableSpecs> _tables;
    private readonly Dictionary<long, IPackageSpecs> _packages;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DatabaseSpecs()
    {
      _tables = new Dictionary<long, ITableSpecs>();
      _packages = new Dictionary<long, IPackageSpecs>();
    }

    public string Name { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    public string CollationName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    public IReadOnlyDictionary<long, IPackageSpecs> Packages
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return _packages; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddPackage(long id, string name)
    {
      // Dictionary.Add throws ArgumentException when the id is already present, so a package id
      // can be added only once.
      _packages.Add(id, new PackageSpecs() { PackageId = id, PackageName = name });
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropPackage(long id)
    {
      // Remove on an unknown id returns false and does nothing, so dropping a missing package is
      // silent.
      _packages.Remove(id);
    }

    public IReadOnlyDictionary<long, ITableSpecs> Tables
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return _tables; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddTable(ITableSpecs specs)
    {
      // Tables are keyed by specs.Id, and a second table with the same id throws, as with
      // packages.
      _tables.Add(specs.Id, specs);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropTable(long tableId)
    {
      _tables.Remove(tableId);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsValid(out string errorMessage)
    {
      return SpecsValidator.IsValid(this, out errorMessage);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public IDatabaseSpecs GetCopy()
    {
      // Packages are rebuilt from their id and name only, while each table is copied through its
      // own GetCopy, so the copy owns separate table objects.
      var copy = new DatabaseSpecs
      {
        Name = Name,
        CollationName = CollationName,
      };

      foreach (var packageSpecs in _packages.Values)
      {
        copy.AddPackage(packageSpecs.PackageId, packageSpecs.PackageName);
      }

      foreach (var tableSpecs in _tables.Values)
      {
        copy.AddTable(tableSpecs.GetCopy());
      }

      return copy;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsEqualTo(IDatabaseSpecs other)
    {
      return Name == other.Name &&
             CollationName == other.CollationName &&
             SamePackages(other) &&
             SameTables(other);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool SamePackages(IDatabaseSpecs other)
    {
      // Equal counts, plus every entry of this side found in the other by id and equal to it, mean
      // both sides hold the same set of packages.
      if (_packages.Count != other.Packages.Count)
      {
        return false;
      }

      foreach (var specs in _packages.Values)
      {
        if (!other.Packages.TryGetValue(specs.PackageId, out var otherSpecs))
        {
          return false;
        }

        if (!specs.IsEqualTo(otherSpecs))
        {
          return false;
        }
      }

      return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool SameTables(IDatabaseSpecs other)
    {
      if (_tables.Count != other.Tables.Count)
      {
        return false;
      }

      foreach (var tableSpecs in _tables.Values)
      {
        if (!other.Tables.TryGetValue(tableSpecs.Id, out var otherSpecs))
        {
          return false;
        }

        if (!tableSpecs.IsEqualTo(otherSpecs))
        {
          return false;
        }
      }

      return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetSpecsText(string left, string right)
    {
      // Appends right to left, with a null right treated as empty; for example ("Field  ", "Age")
      // yields "Field  Age".
      return left + NotNull(right);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string NotNull(string right)
    {
      return right == null ? "" : right;
    }
  }
}
