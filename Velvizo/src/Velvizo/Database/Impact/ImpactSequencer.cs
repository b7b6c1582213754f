/*
 * Turns an ImpactSpecs into an ImpactSequence whose steps are ordered so each change runs after
 * the changes it depends on. Run stores its inputs in instance fields that every private helper
 * reads. It then calls the helpers in a fixed order, and each one appends steps to the shared
 * sequence. Foreign keys and tables are dropped first, and package and table renames pass through
 * temporary names. Column, key and index changes for existing tables follow, and new tables and
 * recreated foreign keys come last. Each Run overwrites the fields, so one instance handles one
 * run at a time.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;

namespace Velvizo.Database.Impact;

/// <summary>
/// A sequencer that converts an <see cref="ImpactSpecs"/> into an <see cref="ImpactSequence"/>.
/// </summary>
public sealed class ImpactSequencer
{
    /// <summary>
    /// Set by Run on every call. The default! initializers only satisfy nullable analysis, so
    /// helpers read valid data only while Run is executing.
    /// </summary>
    private ImpactSpecs _impact = default!;
    private IConnection _db = default!;
    private IDatabaseSpecs _dbSpecs = default!;
    /// <summary>
    /// The sequence being built. Run creates a fresh one on each call and returns it, so steps
    /// never carry over between runs.
    /// </summary>
    private ImpactSequence _seq = default!;

    /// <summary>
    /// Runs the transformation of an <see cref="ImpactSpecs"/> into an <see cref="ImpactSequence"/>.
    /// </summary>
    /// <param name="impactSpecs"></param>
    /// <param name="current"></param>
    /// <param name="dbSpecs"></param>
    /// <returns>An <see cref="ImpactSequence"/></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ImpactSequence Run(ImpactSpecs impactSpecs, IConnection current, IDatabaseSpecs dbSpecs)
    {
        _seq = new();
        _impact = impactSpecs;
        _db = current;
        _dbSpecs = dbSpecs;

        // Foreign keys come off first, both the modified ones and every key on a table being
        // dropped. Later drops, renames and column changes therefore run with those references
        // already removed.
        DropFKs();
        DropTables();
        // Dropped packages get a throwaway name before any renames or creations. This frees their
        // current names for a renamed or new package in the same run.
        RenameDropPackages();
        RenamePackages();
        // Packages are created before MoveTables so a destination exists when a table moves into
        // it. DropPackages runs only after the moves, so tables have left a package before it is
        // removed.
        CreatePackages();
        RenameTables();
        MoveTables();
        RenameFKs();
        DropPackages();

        // Per-table column, key and index changes run after every rename and move has been queued.
        ImpactTables();

        // New tables come after existing ones are reshaped. CreateFKs runs last, so every table a
        // new or modified key refers to has already been created or altered.
        CreateTables();
        CreateFKs();

        return _seq;
    }

    /// <summary>
    /// A dropped package gets a name like "DrOp_42", built from its identifier with the invariant
    /// culture so the name is the same on every machine.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RenameDropPackages()
    {
        foreach (var id in _impact.DropPackages)
        {
            var name = "DrOp_" + id.ToString(CultureInfo.InvariantCulture);
            var step = new RenamePackage(id, name);
            _seq.AddStep(step);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DropPackages()
    {
        foreach (var id in _impact.DropPackages)
        {
            var step = new DropPackage(id);
            _seq.AddStep(step);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CreatePackages()
    {
        foreach (var x in _impact.NewPackages)
        {
            var step = new CreatePackage(_dbSpecs, x.Key);
            _seq.AddStep(step);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RenamePackages()
    {
        // Stage 1:
        foreach (var x in _impact.RenamePackages)
        {
            // Stage 1 moves each renamed package to a temporary name before any final name is
            // applied, which lets names be swapped. If packages 3 (X) and 5 (Y) exchange names,
            // they become TmP_3 and TmP_5, then Y and X, and no two packages ever share a name.
            var step = new RenamePackage(x.Key, GetTempName(x.Key));
            _seq.AddStep(step);
        }

        // Stage 2:
        foreach (var x in _impact.RenamePackages)
        {
            var step = new RenamePackage(x.Key, x.Value);
            _seq.AddStep(step);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RenameTables()
    {
        // Stage 1:
        foreach (var x in _impact.RenameTables)
        {
            // Uses the same two-stage scheme as packages. For example, table 7 becomes TmP_7
            // before it takes its final name.
            var step = new RenameTable(x.Key, GetTempName(x.Key));
            _seq.AddStep(step);
        }

        // Stage 2:
        foreach (var x in _impact.RenameTables)
        {
            var step = new RenameTable(x.Key, x.Value);
            _seq.AddStep(step);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void MoveTables()
    {
        foreach (var x in _impact.MoveTables)
        {
            // Each entry maps a table id to the id of its destination package.
            var step = new MoveTable(x.Key, x.Value);
            _seq.AddStep(step);
        }
    }

    /// <summary>
    /// Produces names like "TmP_7". It is used for both tables and packages, and the identifier
    /// keeps each name unique within its kind.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string GetTempName(long tableId)
    {
        return "TmP_" + tableId.ToString(CultureInfo.InvariantCulture);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RenameFKs()
    {
        // ModifyTables is backed by a readonly field initialized in ImpactSpecs, so it is never
        // null; the ! only silences nullable analysis.
        foreach (var tableImpact in _impact.ModifyTables!.Values)
        {
            RenameFKsTable(tableImpact);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RenameFKTable(ImpactTableSpecs tableImpact, int fkId, string newName)
    {
        var tableId = tableImpact.TableId;
        var step = new RenameFK(tableId, fkId, newName);
        _seq.AddStep(step);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DropFKs()
    {
        foreach (var tableImpact in _impact.ModifyTables!.Values)
        {
            var tableId = tableImpact.TableId;
            foreach (var x in tableImpact.DropConstraints)
            {
                var fkId = x.Key;
                DropFK(tableId, fkId);
            }
            // A modified foreign key is dropped here and recreated from its new specs in
            // CreateFKs, so a modification is carried out as a drop plus a create.
            foreach (var x in tableImpact.ModifyConstraints!.Values)
            {
                DropFK(tableId, x.Id);
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DropFK(long tableId, int fkId)
    {
        var step = new DropForeignKey(tableId, fkId);
        _seq.AddStep(step);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DropTables()
    {
        foreach (var tableId in _impact.DropTables)
        {
            // Dropped tables are read from the live connection rather than the target specs, to
            // learn which foreign keys they still carry.
            var tableSpecs = _db.GetTableSpecs(tableId);
            // The keys of all dropped tables are queued before any table drop, so a key on one
            // dropped table that points at another is gone before either table is removed.
            foreach (var fkId in tableSpecs.ForeignKeys.Keys)
                _seq.AddStep(new DropForeignKey(tableId, fkId));
        }
        foreach (var tableId in _impact.DropTables)
        {
            _seq.AddStep(new DropTable(tableId));
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ImpactTables()
    {
        foreach (var tableImpact in _impact.ModifyTables!.Values)
        {
            ImpactTable(tableImpact);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ImpactTable(ImpactTableSpecs tableImpact)
    {
        // Indexes go first, before the fields they cover change. The primary key is dropped before
        // field changes and recreated after them, and indexes are built last, once every field
        // exists.
        DropIndexes(tableImpact);
        RenameIndexes(tableImpact);
        DropPK(tableImpact);
        DropFields(tableImpact);
        AlterFields(tableImpact);
        CreateFields(tableImpact);
        CreatePK(tableImpact);
        CreateIndexes(tableImpact);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RenameFKsTable(ImpactTableSpecs tableImpact)
    {
        foreach (var x in tableImpact.RenameConstraints)
        {
            RenameFKTable(tableImpact, x.Key, x.Value);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CreateTables()
    {
        foreach (var tableSpecs in _impact.NewTables.Values)
        {
            var step = new CreateTable(tableSpecs.Id, _dbSpecs);
            _seq.AddStep(step);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CreateFKs()
    {
        foreach (var tableImpact in _impact.ModifyTables.Values)
        {
            var tableId = tableImpact.TableId;
            foreach (var fkSpecs in tableImpact.ModifyConstraints.Values)
            {
                CreateFK(tableId, fkSpecs);
            }
            foreach (var fkSpecs in tableImpact.NewConstraints.Values)
            {
                CreateFK(tableId, fkSpecs);
            }
        }
        foreach (var tableSpecs in _impact.NewTables.Values)
        {
            foreach (var fkSpecs in tableSpecs.ForeignKeys.Values)
            {
                CreateFK(tableSpecs.Id, fkSpecs);
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CreateFK(long tableId, IForeignKeySpecs fkSpecs)
    {
        // The referenced table is found in the target specs by the key's TableTo id and passed to
        // the step together with the key specs.
        var referencedTable = _dbSpecs.Tables[fkSpecs.TableTo];
        var step = new CreateForeignKey(tableId, fkSpecs, referencedTable);
        _seq.AddStep(step);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RenameIndexes(ImpactTableSpecs tableImpact)
    {
        var tableId = tableImpact.TableId;
        foreach (var x in tableImpact.RenameIndexes)
        {
            var ixId = x.Key;
            var newName = x.Value;
            // Rebuilt indexes are dropped in DropIndexes and recreated from their specs in
            // CreateIndexes, so they are skipped here.
            if (!tableImpact.RebuildIndexes.ContainsKey(ixId))
            {
                var step = new RenameIndex(tableId, ixId, newName);
                _seq.AddStep(step);
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DropIndexes(ImpactTableSpecs tableImpact)
    {
        // The ids to drop are the union of dropped, modified and rebuilt indexes, minus any id in
        // NewIndexes. For example, drop {1}, modify {2}, rebuild {2,3} and new {3} give {1,2},
        // with index 2 dropped once though it is listed twice.
        var set = new HashSet<int>();
        CollectElements(tableImpact.DropIndexes.Keys, set);
        CollectElements(tableImpact.ModifyIndexes.Keys, set);
        CollectElements(tableImpact.RebuildIndexes.Keys, set);
        set.ExceptWith(tableImpact.NewIndexes.Keys);
        var tableId = tableImpact.TableId;
        foreach (var ixId in set)
        {
            DropIndex(tableId, ixId);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CollectElements(IEnumerable<int> list, HashSet<int> set)
    {
        foreach (var x in list)
        {
            // Adds each id once, however many source lists contain it.
            if (!set.Contains(x))
                set.Add(x);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DropIndex(long tableId, int indexId)
    {
        var step = new DropIndex(tableId, indexId);
        _seq.AddStep(step);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DropPK(ImpactTableSpecs tableImpact)
    {
        // Any primary key impact, whatever it holds, leads to a full drop here and a recreate in
        // CreatePK.
        if (tableImpact.PrimaryKeyImpact is not null)
        {
            var step = new DropPrimaryKey(tableImpact.TableId);
            _seq.AddStep(step);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DropFields(ImpactTableSpecs tableImpact)
    {
        var tableId = tableImpact.TableId;
        foreach (var x in tableImpact.DropFields)
        {
            var fieldId = x.Key;
            var step = new DropField(tableId, fieldId);
            _seq.AddStep(step);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void AlterFields(ImpactTableSpecs tableImpact)
    {
        var tableId = tableImpact.TableId;
        foreach (var x2 in tableImpact.ModifyFields)
        {
            // Each modified field becomes one AlterField step that carries its new specs.
            var step = new AlterField(tableId, x2.Value);
            _seq.AddStep(step);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CreateFields(ImpactTableSpecs tableImpact)
    {
        var tableId = tableImpact.TableId;
        foreach (var fieldSpecs in tableImpact.NewFields)
        {
            var step = new CreateField(tableId, fieldSpecs.Value);
            _seq.AddStep(step);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CreatePK(ImpactTableSpecs tableImpact)
    {
        if (tableImpact.PrimaryKeyImpact is not null)
        {
            var step = new CreatePrimaryKey(tableImpact.TableId, tableImpact.PrimaryKeyImpact);
            _seq.AddStep(step);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CreateIndexes(ImpactTableSpecs tableImpact)
    {
        var tableId = tableImpact.TableId;
        foreach (var x in tableImpact.ModifyIndexes)
        {
            CreateIndex(tableId, x.Value);
        }
        foreach (var x in tableImpact.NewIndexes)
        {
            CreateIndex(tableId, x.Value);
        }
        // A rebuilt index is recreated here only when neither ModifyIndexes nor NewIndexes already
        // created it. With rebuild {2,3}, modify {2} and new {3}, this loop adds nothing.
        foreach (var x in tableImpact.RebuildIndexes)
        {
            if (!tableImpact.ModifyIndexes.ContainsKey(x.Key) && !tableImpact.NewIndexes.ContainsKey(x.Key))
                CreateIndex(tableId, x.Value);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CreateIndex(long tableId, IIndexSpecs specs)
    {
        var step = new CreateIndex(tableId, specs);
        _seq.AddStep(step);
    }
}
