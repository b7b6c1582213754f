/*
 * Defines the table, package and foreign key change steps that an impact sequence runs. Each step
 * stores identifiers and a target value when it is built. Execute applies one change through the
 * transaction. Icon gives the step's category, and GetDescription builds a readable line for it.
 * Descriptions mix the transaction's current state with the target database specs and pass the
 * values to a numbered Unwraped.Tx template.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using System.Runtime.CompilerServices;

namespace Velvizo.Database.Impact;

internal sealed class MoveTable : IImpactStep
{
    /// <summary>
    /// Key used to look up the table in both the transaction and the target specs.
    /// </summary>
    private readonly long _tableId;
    private readonly long _newPackageId;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public MoveTable(long tableId, long newPackageId)
    {
        _tableId = tableId;
        _newPackageId = newPackageId;
    }

    public ImpactStepIcon Icon { [MethodImpl(MethodImplOptions.NoInlining)] get => ImpactStepIcon.Alter; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(ITransaction tx)
    {
        tx.MoveTable(_tableId, _newPackageId);
    }


    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetDescription(ITransaction tx, IDatabaseSpecs dbSpecs)
    {
        // The source comes from the transaction, which still holds the table's current package.
        // The destination comes from the target specs under the same id.
        var srcTable = tx.GetTable(_tableId).TableSpecs;
        var dstTable = dbSpecs.Tables[_tableId];
        var srcName = dstTable.PackageName + '.' + srcTable.Name;
        return string.Format(Unwraped.Tx(69), srcName, srcTable.PackageName, dstTable.PackageName);
    }

}

internal sealed class RenameTable : IImpactStep
{
    private readonly long _tableId;
    private readonly string _newName;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public RenameTable(long tableId, string newName)
    {
        _tableId = tableId;
        _newName = newName;
    }

    public ImpactStepIcon Icon { [MethodImpl(MethodImplOptions.NoInlining)] get => ImpactStepIcon.Alter; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(ITransaction tx)
    {
        tx.RenameTable(this._tableId, _newName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetDescription(ITransaction tx, IDatabaseSpecs dbSpecs)
    {
        // The table is shown by its numeric id in the current UI culture rather than by its old
        // name, so no lookup in the transaction or specs is needed.
        return string.Format(Unwraped.Tx(69), _tableId.ToString(System.Globalization.CultureInfo.CurrentUICulture), _newName);
    }
}
internal sealed class RenamePackage : IImpactStep
{
    private readonly long _packageId;
    private readonly string _packageName;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public RenamePackage(long packageId, string packageName)
    {
        _packageId = packageId;
        _packageName = packageName;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(ITransaction tx)
    {
        tx.RenamePackage(this._packageId, _packageName);
    }

    public ImpactStepIcon Icon { [MethodImpl(MethodImplOptions.NoInlining)] get => ImpactStepIcon.Alter; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetDescription(ITransaction tx, IDatabaseSpecs dbSpecs)
    {
        return string.Format(Unwraped.Tx(38), _packageId.ToString(System.Globalization.CultureInfo.CurrentUICulture), _packageName);
    }
}
internal sealed class RenameFK : IImpactStep
{
    private readonly long _tableId;
    /// <summary>
    /// An int key into the table's ForeignKeys collection, while the table itself is keyed by a
    /// long.
    /// </summary>
    private readonly int _fkId;
    private readonly string _newName;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public RenameFK(long tableId, int fkId, string newName)
    {
        _tableId = tableId;
        _fkId = fkId;
        _newName = newName;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(ITransaction tx)
    {
        // This rename goes through the table object taken from the transaction, unlike table and
        // package renames, which call the transaction directly.
        var table = tx.GetTable(_tableId);
        table.RenameForeignKey(_fkId, _newName);
    }

    public ImpactStepIcon Icon { [MethodImpl(MethodImplOptions.NoInlining)] get => ImpactStepIcon.Alter; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetDescription(ITransaction tx, IDatabaseSpecs dbSpecs)
    {
        // The old name is read from the transaction's copy of the table, which still carries the
        // existing key name. The table's full name comes from the target specs.
        var srcName = tx.GetTable(_tableId).TableSpecs.ForeignKeys[_fkId].Name;
        return string.Format(Unwraped.Tx(4), dbSpecs.Tables[_tableId].FullName, srcName, _newName);
    }
}

internal sealed class DropForeignKey : IImpactStep
{
    private readonly long _tableId;
    private readonly int _fkId;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DropForeignKey(long tableId, int fkId)
    {
        _tableId = tableId;
        _fkId = fkId;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(ITransaction tx)
    {
        var table = tx.GetTable(_tableId);
        table.DropForeignKey(_fkId);
    }

    /// <summary>
    /// Drop sets this step apart from the Alter icon that the rename and move steps use.
    /// </summary>
    public ImpactStepIcon Icon { [MethodImpl(MethodImplOptions.NoInlining)] get => ImpactStepIcon.Drop; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetDescription(ITransaction tx, IDatabaseSpecs dbSpecs)
    {
        // Falls back to the transaction's table when the target specs have no entry for the id.
        // ImpactSequencer also emits this step for tables it drops, and those tables may be absent
        // from the target.
        var tableName = dbSpecs.Tables.TryGetValue(_tableId, out var tableSpecs) ? tableSpecs.FullName : tx.GetTable(_tableId).TableSpecs.FullName;
        // The key name is always read from the transaction, whichever source supplied the table
        // name above.
        var fkName = tx.GetTable(_tableId).TableSpecs.ForeignKeys[_fkId].Name;
        return string.Format(Unwraped.Tx(19), tableName, fkName);
    }
}

internal sealed class DropTable : IImpactStep
{
    private readonly long _tableId;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DropTable(long tableId)
    {
        _tableId = tableId;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(ITransaction tx)
    {
        tx.DropTable(_tableId);
    }

    public ImpactStepIcon Icon { [MethodImpl(MethodImplOptions.NoInlining)] get => ImpactStepIcon.Drop; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetDescription(ITransaction tx, IDatabaseSpecs dbSpecs)
    {
        // Only the transaction is consulted, so the description does not depend on the table being
        // present in the target specs.
        var tableName = tx.GetTable(_tableId).TableSpecs.FullName;
        return string.Format(Unwraped.Tx(8), tableName);
    }
}
