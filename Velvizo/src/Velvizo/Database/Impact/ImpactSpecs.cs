using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Velvizo.Database.Structure;

namespace Velvizo.Database.Impact;

/// <summary>
/// The definition of the changes needed to carry an implementation specification to an updated version.
/// </summary>
[Serializable]
public sealed class ImpactSpecs
{
    private readonly Dictionary<long, IPackageSpecs> _newPackages = new();
    private readonly Dictionary<long, string> _renamePackages = new();
    private readonly Dictionary<long, ITableSpecs> _newTables = new();
    private readonly Dictionary<long, ImpactTableSpecs> _modifyTables = new();
    private readonly Dictionary<long, string> _renameTables = new();
    private readonly Dictionary<long, long> _moveTables = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ImpactSpecs()
    {
    }

    /// <summary>
    /// Gets a dictionary of binaries to be installed.
    /// </summary>
    public Dictionary<int, CompiledItem> InstallBinaries { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new();
    /// <summary>
    /// Gets a collection of binaries to be droped.
    /// </summary>
    public HashSet<int> DropBinaries { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = new();

    /// <summary>
    /// Gets a collections of new packages.
    /// </summary>
    public IReadOnlyDictionary<long, IPackageSpecs> NewPackages { [MethodImpl(MethodImplOptions.NoInlining)] get => _newPackages; }
    /// <summary>
    /// Adds a new package keyed by its own PackageId. Adding the same identifier twice throws.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void NewPackagesAdd(IPackageSpecs specs)
    {
        _newPackages.Add(specs.PackageId, specs);
    }

    private readonly HashSet<long> _dropPackages = new();
    /// <summary>
    /// Gets a collection of identifiers of packages that will be dropped.
    /// </summary>
    public HashSet<long> DropPackages { [MethodImpl(MethodImplOptions.NoInlining)] get => _dropPackages; }
    /// <summary>
    /// Adding an identifier that is already present has no effect, because a set is used.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropPackagesAdd(long id)
    {
        DropPackages.Add(id);
    }

    /// <summary>
    /// Gets a dictionary of new names for packages that will be renamed.
    /// </summary>
    public IReadOnlyDictionary<long, string> RenamePackages { [MethodImpl(MethodImplOptions.NoInlining)] get => _renamePackages; }
    /// <summary>
    /// Adding a second rename for the same package throws, so each package can have only one target
    /// name.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RenamePackagesAdd(long id, string name)
    {
        _renamePackages.Add(id, name);
    }

    /// <summary>
    /// Gets a dictionary of specifications of tables that are required but do not already exists in the database.
    /// </summary>
    public IReadOnlyDictionary<long, ITableSpecs> NewTables { [MethodImpl(MethodImplOptions.NoInlining)] get => _newTables; }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void NewTablesAdd(long id, ITableSpecs specs)
    {
        _newTables.Add(id, specs);
    }

    /// <summary>
    /// Gets a dictionary of specifications of tables that must be modified.
    /// </summary>
    public IReadOnlyDictionary<long, ImpactTableSpecs> ModifyTables { [MethodImpl(MethodImplOptions.NoInlining)] get => _modifyTables; }
    /// <summary>
    /// The sequencer reads this collection in several passes and treats every entry as an existing
    /// table.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifyTablesAdd(long id, ImpactTableSpecs specs)
    {
        _modifyTables.Add(id, specs);
    }

    private readonly HashSet<long> _dropTables = new();
    /// <summary>
    /// Gets a collection of identifiers of tables that will be dropped.
    /// </summary>
    public HashSet<long> DropTables { [MethodImpl(MethodImplOptions.NoInlining)] get => _dropTables; }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropTablesAdd(long id)
    {
        DropTables.Add(id);
    }

    /// <summary>
    /// Gets a dictionary with the changes of names of tables.
    /// </summary>
    public IReadOnlyDictionary<long, string> RenameTables { [MethodImpl(MethodImplOptions.NoInlining)] get => _renameTables; }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RenameTablesAdd(long id, string name)
    {
        _renameTables.Add(id, name);
    }

    /// <summary>
    /// Gets a dictionary with the changes of packages that must contain tables.
    /// </summary>
    public IReadOnlyDictionary<long, long> MoveTables { [MethodImpl(MethodImplOptions.NoInlining)] get => _moveTables; }
    /// <summary>
    /// Maps a table identifier to the identifier of its new package. Each table can be moved only
    /// once, and a second add throws.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveTablesAdd(long tableId, long packageId)
    {
        _moveTables.Add(tableId, packageId);
    }
}
