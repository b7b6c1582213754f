/*
 * Generates the form markup and script lines for one checkbox entry step bound to a table field.
 * Draw writes a label-wrapped tri-state box into the shared form builder. Load and Save write
 * statements into the shared code builder that copy the field's _YesNo value into the box's State
 * and back, falling back to $xXx.Null when either side has no value. Save registers the field
 * number with the context, so NeedSave on any later controller for the same field returns false.
 * Primary key fields also get a disable statement on update and a pre-insert assignment to the
 * field's variable.
 */
#nullable enable
using System;
using System.Text;

using Velvizo.ModelerEngine.Tables;


namespace Velvizo.ModelerEngine.Designers.DataEntry {
internal sealed class CheckboxController : IEntryStepController {
    private readonly DataEntryContext _context;
    private readonly string _elementId;
    private readonly TableInfo.FieldInfo _field;

    public CheckboxController(DataEntryContext context, FieldEntry entry) {
        _context = context;
        // Computed once so that Draw, Load, Save, Focus, DisableOnUpdate and BeforeSaveInsert all
        // emit the same element identifier.
        _elementId = context.Namer.GetIdentifier("Checkbox", "Checkbox", entry.Name);
        _field = context.Table.Fields[entry.FieldNbr];
    }

    public void Additions() {
    }

    public void OnLoad() {
    }

    public void Draw() {
        StringBuilder builder = _context.FormBuilder;
        builder.Append("<label class=\"ConnectorText\">");

        // The box is printed first and its label after it, both inside the outer label opened
        // above.
        _context.Layout.PrintTextbox(_elementId, "TriStateBox");
        PrintCheckboxLabel(_field, _elementId);

        builder.Append("</label>");
    }

    public void Load() {
        StringBuilder code = _context.CodeBuilder;
        string cursor = _context.Namer.GetStandardCursor();
        _context.Source.Indent(2);
        code.Append(_elementId);
        code.Append(".State = ");
        code.Append(cursor);
        code.Append('.');
        code.Append(_field.Name);
        // Example: with element id Chk, cursor row and field Paid, this emits "Chk.State =
        // row.Paid_YesNo ?? $xXx.Null;".
        code.AppendLine("_YesNo ?? $xXx.Null;");
    }

    public bool NeedSave() {
        // Stays true until some controller has registered this field number as saved.
        return !_context.IsFieldSaved(_field.FieldNbr);
    }

    public void Save() {
        StringBuilder code = _context.CodeBuilder;
        string cursor = _context.Namer.GetStandardCursor();
        _context.Source.Indent(2);
        code.Append(cursor);
        code.Append('.');
        code.Append(_field.Name);
        code.Append("_YesNo = ");
        code.Append(_elementId);
        // A set State is converted to a byte, and an unset State stores the null token.
        code.Append(".State.HasValue ? Convert.ToByte(");
        code.Append(_elementId);
        code.Append(".State) : $xXx.Null;");
        // Registered only after the statement is written, so a second controller bound to the same
        // field skips its save.
        _context.RegisterSavedField(_field.FieldNbr);
    }

    private void PrintCheckboxLabel(TableInfo.FieldInfo field, string id) {
        StringBuilder builder = _context.FormBuilder;
        builder.Append("<label class=\"ConnectorText\" id=\"");
        builder.Append(id);
        builder.Append("Label\" style=\"float:left;vertical-align: top;");
        _context.Layout.CutName(field.Name!);
        builder.Append("\">&nbsp;</label>");
    }

    public void Focus() {
        StringBuilder code = _context.CodeBuilder;
        _context.Source.Indent(1);
        code.Append(_elementId);
        code.AppendLine(".Focus();");
    }

    public void DisableOnUpdate() {
        StringBuilder code = _context.CodeBuilder;
        _context.Source.Indent(1);
        code.Append(_elementId);
        code.AppendLine(".Disabled = true;");
    }

    public bool NeedDisableOnUpdate() {
        return _context.Table.IsFieldInPrimaryKey(_field.FieldNbr);
    }

    public void BeforeSaveInsert() {
        // Only primary key fields are assigned before insert, the same condition
        // NeedDisableOnUpdate uses.
        if (_context.Table.IsFieldInPrimaryKey(_field.FieldNbr)) {
            StringBuilder code = _context.CodeBuilder;
            string fieldVariable = _context.GetFieldVariableName(_field);
            _context.Source.Indent(1);
            code.Append(fieldVariable);
            code.Append(" = ");
            code.Append(_elementId);
            code.Append(".State.HasValue ? Convert.ToByte(");
            code.Append(_elementId);
            code.AppendLine(".State) : $xXx.Null;");
        }
    }

    public void BeforeSaveUpdate() {
    }
}
}
