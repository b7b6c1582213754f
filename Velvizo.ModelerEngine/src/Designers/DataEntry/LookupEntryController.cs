/*
 * Generates script text for a lookup data-entry field tied to a foreign key of the edited table.
 * Every method appends to the context's shared code builder and asks the context's source to
 * indent before each line. The constructor resolves the foreign key, the referenced table and the
 * generated identifiers once, so all emitters use the same names. Additions writes helper
 * functions (a key reader, a composite builder for multi-field keys, and a search handler), and
 * Load, BeforeSave and Save write fragments that call those helpers by name. Save and NeedSave
 * work with the context's saved-field registry so that other entries do not write a column this
 * entry has already written.
 */
#region

using Velvizo.ModelerEngine.Designers.Main;
using Velvizo.ModelerEngine.Tables;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;

#endregion

#nullable disable

namespace Velvizo.ModelerEngine.Designers.DataEntry;

/// <summary>
/// Implements the entry-step contract for one lookup entry. Its fields are all readonly, and its
/// output goes only into the context's builder.
/// </summary>
internal sealed class LookupEntryController : IEntryStepController
{
    private readonly DataEntryContext _context;
    /// <summary>
    /// The foreign key selected by the entry's FKNbr from the edited table; its Fields list holds
    /// field numbers of the edited table, in key order.
    /// </summary>
    private readonly TableInfo.ForeignKey _fk;
    /// <summary>
    /// Structure of the referenced table, loaded by the entry's TableToId; its PrimaryKeyPositions
    /// decide between single-key and composite output.
    /// </summary>
    private readonly TableInfo _foreignTable;
    private readonly string _elementId;
    private readonly string _getComposite;
    private readonly string _keysSave;
    private readonly string _readFK;
    private readonly LookupEntry _entry;

    #region Constructors

    [MethodImpl(MethodImplOptions.NoInlining)]
    public LookupEntryController(DataEntryContext context, LookupEntry entry)
    {
        _context = context;
        _entry = entry;
        _elementId = context.Namer.GetIdentifier("txt", "", entry.Name);
        _fk = context.Table.ForeignKeys[entry.FKNbr];
        _foreignTable = context.BuildContext.GetTableStructure(entry.TableToId);
        _getComposite = _context.Namer.GetIdentifier("get_composite", "", _entry.Name);
        // The entry name is prefixed with "$" before naming, as is done for _readFK on the next
        // line.
        _keysSave = _context.Namer.GetIdentifier("keys_save_", "", "$" + _entry.Name);
        _readFK = _context.Namer.GetIdentifier("read_fk_", "", "$" + _entry.Name);
    }

    #endregion

    #region IEntryStepController Members

    /// <summary>
    /// Emits the helpers in a fixed order. The composite builder is written only when the foreign
    /// key has more than one field, so a one-field key produces only the reader and the search
    /// function.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Additions()
    {
        ReadForeignKey();
        if (_fk.Fields.Count > 1)
        {
            GetComposite();
        }
        OnSearch();
    }

    /// <summary>
    /// Binds the element's onload handler to element_load.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnLoad()
    {
        var builder = _context.CodeBuilder;
        _context.Source.Indent(1);
        builder.Append(_elementId);
        builder.AppendLine(".onload = element_load;");
    }

    /// <summary>
    /// Emits a function with one parameter per foreign-key field, named by the namer with a "$"
    /// prefix. The locals map records field number to parameter name so the second loop can find
    /// each name by position. For fields [3, 7] it emits two parameters and the assignments [0] and
    /// [1]. A field number repeated in the key makes Dictionary.Add throw.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void GetComposite()
    {
        var builder = _context.CodeBuilder;
        var locals = new Dictionary<int, string>();
        builder.Append("function ");
        builder.Append(_getComposite);
        builder.Append("(");
        for (var s = 0; s < _fk.Fields.Count; s++)
        {
            var nbr = _fk.Fields[s];
            var field = _context.Table.Fields[nbr];
            var local = _context.Namer.GetIdentifier("$", "", field.Name);
            locals.Add(nbr, local);
            if (s > 0)
            {
                builder.Append(", ");
            }
            builder.Append(local);
        }
        builder.AppendLine(")");
        var variable = _context.Namer.GetIdentifier("$", "", "composite");
        _context.Source.Indent(1);
        builder.Append("var ");
        builder.Append(variable);
        builder.AppendLine(";");
        for (var i = 0; i < _fk.Fields.Count; i++)
        {
            _context.Source.Indent(1);
            builder.Append(variable);
            builder.Append("[");
            // Invariant culture keeps the index digits free of locale formatting.
            builder.Append(i.ToString(CultureInfo.InvariantCulture));
            builder.Append("] = ");
            var position = _fk.Fields[i];
            builder.Append(locals[position]);
            builder.AppendLine(";");
        }
        _context.Source.Indent(1);
        builder.Append("return ");
        builder.Append(variable);
        builder.AppendLine(";");
        builder.AppendLine("}");
        builder.AppendLine();
    }

    /// <summary>
    /// Emits a one-parameter reader function that switches on the element. The body depends on the
    /// foreign key's field count.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ReadForeignKey()
    {
        var builder = _context.CodeBuilder;
        var indicator = _context.Namer.GetIdentifier("$", "", "indicator");
        builder.Append("function ");
        builder.Append(_readFK);
        builder.Append("(");
        builder.Append(indicator);
        builder.AppendLine(")");
        _context.Source.Indent(1);
        builder.Append("switch (");
        builder.Append(_elementId);
        builder.AppendLine(")");
        // A single-field key assigns the element to the parameter. A multi-field key emits a case
        // label naming the search function "s" plus the element id, which OnSearch defines.
        if (_fk.Fields.Count == 1)
        {
            _context.Source.Indent(2);
            builder.Append(indicator);
            builder.Append(" = ");
            builder.Append(_elementId);
            builder.AppendLine(";");
        }
        else
        {
            _context.Source.Indent(2);
            builder.Append("case s");
            builder.Append(_elementId);
            builder.Append(": return ");
            builder.Append(indicator);
            builder.AppendLine(";");
        }
        _context.Source.Indent(1);
        builder.AppendLine("}");
        builder.AppendLine("}");
        builder.AppendLine();
    }

    /// <summary>
    /// Emits the search function "s" plus the element id. Keys and composite locals are declared
    /// only when the referenced table's primary key does not have exactly one position.
    /// OnSearchForeachBlock applies the same test, so the multi-key body only uses variables
    /// declared here.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnSearch()
    {
        var builder = _context.CodeBuilder;
        builder.Append("function s");
        builder.Append(_elementId);
        builder.AppendLine("()");
        var cursor = _context.Namer.GetIdentifier("$", "", "cursor");
        var keys = _context.Namer.GetIdentifier("$", "", "keys");
        var composite = _context.Namer.GetIdentifier("$", "", "composite");
        _context.Source.Indent(1);
        builder.Append("var ");
        builder.Append(cursor);
        if (_foreignTable.PrimaryKeyPositions.Count != 1)
        {
            builder.Append(", ");
            builder.Append(keys);
            builder.Append(", ");
            builder.Append(composite);
        }
        builder.AppendLine(";");
        _context.Source.Indent(1);
        builder.Append(cursor);
        builder.Append(" = ");
        builder.Append(_elementId);
        builder.AppendLine(".search();");
        _context.Source.Indent(1);
        builder.Append(_elementId);
        builder.AppendLine(")");
        // The namer's standard cursor is separate from the local cursor variable declared above.
        var cursor2 = _context.Namer.GetStandardCursor();
        // Position 0 is read unconditionally, so the referenced table must have at least one
        // primary-key position.
        var primaryKeyField = GetForeignTablePrimaryKeyField(0);
        _context.Source.Indent(1);
        // Builds the lookup call from the standard cursor, a "p"-prefixed table identifier and the
        // description field name, followed by the local cursor's close.
        builder.Append("end: if (");
        builder.Append(cursor2);
        builder.Append(" = p");
        builder.Append(GetForeignTableIdentifier());
        builder.Append("(");
        builder.Append(cursor2);
        builder.Append(", 'description', ");
        builder.Append(GetFieldDescription());
        builder.Append(")) ");
        builder.Append(cursor);
        builder.AppendLine(".close;");
        OnSearchForeachBlock(primaryKeyField, keys, composite);
        _context.Source.Indent(1);
        builder.AppendLine("}");
        builder.AppendLine("}");
        builder.AppendLine();
    }

    /// <summary>
    /// Dispatches on the same primary-key count test that OnSearch uses when declaring its
    /// variables.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnSearchForeachBlock(string foreignFieldId, string composite, string keys)
    {
        if (_foreignTable.PrimaryKeyPositions.Count == 1)
        {
            LoadEntrySingleKey(foreignFieldId);
            return;
        }
        LoadEntryMultipleKeys(composite, keys);
    }

    /// <summary>
    /// Assigns the element from the cursor's field together with a quoted text. The field used for
    /// that text is the one at the entry's ForeignFieldNbr, the same value GetFieldDescription
    /// returns.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LoadEntrySingleKey(string foreignFieldId)
    {
        var builder = _context.CodeBuilder;
        var cursor = _context.Namer.GetStandardCursor();
        var primaryKey = _foreignTable.Fields[_entry.ForeignFieldNbr].Name;
        _context.Source.Indent(2);
        builder.Append(_elementId);
        builder.Append(" = ");
        builder.Append(cursor);
        builder.Append(".");
        builder.Append(foreignFieldId);
        builder.Append(", '");
        builder.Append(cursor);
        builder.Append(".");
        builder.Append(primaryKey);
        builder.AppendLine("');");
    }

    /// <summary>
    /// Emits one array assignment per primary-key position of the referenced table, then joins
    /// them. For keys A and B it writes keys[0] = cursor.A, keys[1] = cursor.B, and composite =
    /// keys.join().
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LoadEntryMultipleKeys(string composite, string keys)
    {
        var builder = _context.CodeBuilder;
        var cursor = _context.Namer.GetStandardCursor();
        for (var i = 0; i < _foreignTable.PrimaryKeyPositions.Count; i++)
        {
            _context.Source.Indent(2);
            builder.Append(keys);
            builder.Append("[");
            builder.Append(i.ToString(CultureInfo.InvariantCulture));
            builder.Append("] = ");
            builder.Append(cursor);
            builder.Append(".");
            var primaryKey = GetForeignTablePrimaryKeyField(i);
            builder.Append(primaryKey);
            builder.AppendLine(";");
        }
        _context.Source.Indent(2);
        builder.Append(composite);
        builder.Append(" = ");
        builder.Append(keys);
        builder.AppendLine(".join();");
        var description = GetFieldDescription();
        _context.Source.Indent(2);
        builder.Append(_elementId);
        builder.Append(" = ");
        builder.Append(composite);
        builder.Append(", '");
        builder.Append(cursor);
        builder.Append(".");
        builder.Append(description);
        builder.AppendLine("');");
    }

    /// <summary>
    /// Name of the referenced table's field at the entry's ForeignFieldNbr.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private string GetFieldDescription()
    {
        return _foreignTable.Fields[_entry.ForeignFieldNbr].Name;
    }

    /// <summary>
    /// Prefixes the table name with "T". A table in another package also gets the package name and
    /// an underscore, so table Orders in package Sales becomes TSales_Orders. The package list is
    /// indexed by the preview's PackageId.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private string GetForeignTableIdentifier()
    {
        var context = _context.BuildContext;
        var preview = context.GetTablePreview(_fk.TableToId);
        if (preview.PackageId == context.CurrentPackageId)
        {
            return "T" + preview.Name;
        }
        var packages = context.ListPackages();
        return "T" + packages[preview.PackageId] + "_" + preview.Name;
    }

    /// <summary>
    /// Maps a primary-key position to a field number, then to that field's name.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private string GetForeignTablePrimaryKeyField(int position)
    {
        var keyFieldNbr = _foreignTable.PrimaryKeyPositions[position];
        return _foreignTable.Fields[keyFieldNbr].Name;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Draw()
    {
        // The width is passed to the layout as the string "24".
        _context.Layout.PrintRegularEntry(_entry.Name, _elementId, "24");
    }

    /// <summary>
    /// Uses the single-key form when the referenced table's primary key has exactly one position;
    /// otherwise it uses the composite form.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load()
    {
        if (_foreignTable.PrimaryKeyPositions.Count == 1)
        {
            LoadSimple();
            return;
        }
        LoadComposite();
    }

    /// <summary>
    /// The value comes from the edited table's first foreign-key field. The quoted text chains the
    /// entry name with the description field name.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LoadSimple()
    {
        var builder = _context.CodeBuilder;
        var cursor = _context.Namer.GetStandardCursor();
        _context.Source.Indent(2);
        builder.Append(_elementId);
        builder.Append(" = ");
        builder.Append(cursor);
        builder.Append(".");
        builder.Append(GetForeignKeyField(0));
        builder.Append(", '");
        builder.Append(cursor);
        builder.Append(".");
        builder.Append(_entry.Name);
        builder.Append(".");
        builder.Append(GetFieldDescription());
        builder.AppendLine("';");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private string GetForeignKeyField(int position)
    {
        var nbr = _fk.Fields[position];
        return _context.Table.Fields[nbr].Name;
    }

    /// <summary>
    /// Calls the composite helper with one cursor field per foreign-key field, in key order, which
    /// matches the parameter order GetComposite emits. The quoted text uses the foreign key's name
    /// and the description field.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LoadComposite()
    {
        var builder = _context.CodeBuilder;
        var cursor = _context.Namer.GetStandardCursor();
        _context.Source.Indent(2);
        builder.Append(_elementId);
        builder.Append(" = ");
        builder.Append(_getComposite);
        builder.Append("(");
        for (var i = 0; i < _fk.Fields.Count; i++)
        {
            if (i > 0)
            {
                builder.Append(", ");
            }
            builder.Append(cursor);
            builder.Append(".");
            builder.Append(GetLocalField(i));
        }
        builder.Append("), '");
        builder.Append(cursor);
        builder.Append(".");
        builder.Append(_fk.Name);
        builder.Append(".");
        builder.Append(GetFieldDescription());
        builder.AppendLine("';");
    }

    /// <summary>
    /// Both insert and update read the key into the save variable. Only an insert then copies key
    /// parts into the primary-key variables.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BeforeSaveInsert()
    {
        BeforeSave();
        StoreParameterValues();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BeforeSaveUpdate()
    {
        BeforeSave();
    }

    /// <summary>
    /// Declares the save variable and passes it to the reader function. It must be emitted before
    /// Save, whose assignments index into this variable.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void BeforeSave()
    {
        var builder = _context.CodeBuilder;
        _context.Source.Indent(1);
        builder.Append("var ");
        builder.Append(_keysSave);
        builder.AppendLine(";");
        _context.Source.Indent(1);
        builder.Append(_readFK);
        builder.Append("(");
        builder.Append(_keysSave);
        builder.AppendLine(");");
    }

    /// <summary>
    /// Copies only those foreign-key fields that are also in the edited table's primary key. The
    /// index stays the foreign-key position, so skipped fields do not shift the mapping. For fields
    /// [2, 5] where only 5 is in the key, it emits that field's variable = keys_save[1].
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void StoreParameterValues()
    {
        var builder = _context.CodeBuilder;
        for (var i = 0; i < _fk.Fields.Count; i++)
        {
            var nbr = _fk.Fields[i];
            if (!_context.Table.IsFieldInPrimaryKey(nbr))
            {
                continue;
            }
            var field = _context.Table.Fields[nbr];
            var variable = _context.GetFieldVariableName(field);
            _context.Source.Indent(1);
            builder.Append(variable);
            builder.Append(" = ");
            builder.Append(_keysSave);
            builder.Append("[");
            builder.Append(i.ToString(CultureInfo.InvariantCulture));
            builder.AppendLine("];");
        }
    }

    /// <summary>
    /// Skips fields another entry has already saved. The first flag passes through SaveField so
    /// commas appear only between the assignments actually written.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save()
    {
        var builder = _context.CodeBuilder;
        var cursor = _context.Namer.GetStandardCursor();
        var first = true;
        for (var i = 0; i < _fk.Fields.Count; i++)
        {
            var nbr = _fk.Fields[i];
            if (_context.IsFieldSaved(nbr))
            {
                continue;
            }
            first = SaveField(builder, cursor, first, i);
        }
    }

    /// <summary>
    /// Writes a comma before every assignment except the first. It then registers the field as
    /// saved, so later calls to Save and NeedSave skip it. It always returns false once it has
    /// written.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool SaveField(StringBuilder builder, string cursor, bool first, int index)
    {
        if (!first)
        {
            builder.AppendLine(",");
        }
        first = false;
        _context.Source.Indent(2);
        builder.Append(cursor);
        builder.Append(".");
        builder.Append(GetLocalField(index));
        builder.Append(" = ");
        builder.Append(_keysSave);
        builder.Append("[");
        builder.Append(index.ToString(CultureInfo.InvariantCulture));
        builder.Append("]");
        // The registry is keyed by the edited table's field number, not the index in the foreign
        // key.
        _context.RegisterSavedField(_fk.Fields[index]);
        return first;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private string GetLocalField(int index)
    {
        var fieldNbr = _fk.Fields[index];
        return _context.Table.Fields[fieldNbr].Name;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Focus()
    {
        var builder = _context.CodeBuilder;
        _context.Source.Indent(1);
        builder.Append(_elementId);
        builder.AppendLine(".focus();");
    }

    /// <summary>
    /// True as soon as any foreign-key field is still unsaved. A key with no fields gives false.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool NeedSave()
    {
        foreach (var fieldNbr in _fk.Fields)
        {
            if (!_context.IsFieldSaved(fieldNbr))
            {
                return true;
            }
        }
        return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DisableOnUpdate()
    {
        var builder = _context.CodeBuilder;
        _context.Source.Indent(1);
        builder.Append(_elementId);
        builder.AppendLine(".disable();");
    }

    /// <summary>
    /// True only when every foreign-key field belongs to the edited table's primary key. One
    /// non-key field returns false at once, and a key with no fields gives true.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool NeedDisableOnUpdate()
    {
        var table = _context.Table;
        foreach (var fieldNbr in _fk.Fields)
        {
            if (!table.IsFieldInPrimaryKey(fieldNbr))
            {
                return false;
            }
        }
        return true;
    }

    #endregion
}
