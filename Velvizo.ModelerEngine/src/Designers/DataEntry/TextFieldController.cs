/*
 * Generates the form entry and client script for a field edited through a single input element,
 * whose id is derived once from the entry name and reused by every member. Draw hands that id and
 * the input type to the layout, while the other members append script that reads or writes the
 * element's value: Load copies the standard cursor's field into it, Save copies it back and
 * records the field in the shared context, and BeforeSaveInsert copies it into the field variable
 * for primary-key fields.
 */
using System;

namespace Velvizo.ModelerEngine.Designers.DataEntry
{
    internal sealed class TextFieldController : IEntryStepController
    {
        private readonly DataEntryContext _context;
        private readonly FieldEntry _entry;
        /// <summary>
        /// Input type passed unchanged to the layout when the entry is drawn.
        /// </summary>
        private readonly string _type;
        private readonly string _elementId;
        private readonly Tables.TableInfo.FieldInfo _field;

        public TextFieldController(DataEntryContext context, FieldEntry entry, string type)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _entry = entry;
            _type = type;
            _elementId = context.Namer.GetIdentifier("edit", "ETR", entry.Name);
            _field = context.Table.Fields[entry.FieldNbr];
        }

        public void OnLoad()
        {
            // Only string fields get a maximum length; other data types emit nothing here.
            if (_field.DataType == Velvizo.Extensibility.Operation.DBDataTypes.DBTypeString)
                AddFieldMaxLength();
        }

        private void AddFieldMaxLength()
        {
            var sb = _context.CodeBuilder;

            _context.Source.Indent(1);
            sb.Append(_elementId);
            sb.Append(".maxlength = $Core.fieldlength(");
            // The maximum length is the field's, which the compiler reads from the table named
            // here.
            sb.Append(_context.Source.TableIdentifier);
            sb.Append('.');
            sb.Append(_field.Name);
            sb.AppendLine(");");
        }

        public void Draw()
        {
            _context.Layout.PrintRegularEntry(_entry.Name, _elementId, _type);
        }

        public void Load()
        {
            var sb = _context.CodeBuilder;
            var table = _context.Namer.GetStandardCursor();
            _context.Source.Indent(2);
            sb.Append(_elementId);
            sb.Append(".value = ");
            sb.Append(table);
            sb.Append('.');
            sb.Append(_field.Name);
            sb.AppendLine(";");
        }

        public void BeforeSaveInsert()
        {
            // For primary-key fields only, the field variable takes the element's value before an
            // insert.
            if (_context.Table.IsFieldInPrimaryKey(_field.FieldNbr))
            {
                var sb = _context.CodeBuilder;
                var v = _context.GetFieldVariableName(_field);
                _context.Source.Indent(1);
                sb.Append(v);
                sb.Append(" = ");
                sb.Append(_elementId);
                sb.AppendLine(".value;");
            }
        }

        public void BeforeSaveUpdate()
        {
        }

        /// <summary>
        /// False once Save has registered the field, so it is written only once.
        /// </summary>
        public bool NeedSave() => !_context.IsFieldSaved(_field.FieldNbr);

        public void Save()
        {
            var sb = _context.CodeBuilder;
            var table = _context.Namer.GetStandardCursor();
            _context.Source.Indent(2);
            sb.Append(table);
            sb.Append('.');
            sb.Append(_field.Name);
            sb.Append(" = ");
            sb.Append(_elementId);
            sb.Append(".value");
            // Records the field as saved in the shared context, which NeedSave checks.
            _context.RegisterSavedField(_field.FieldNbr);
        }

        public void Additions() { }

        public void Focus()
        {
            var sb = _context.CodeBuilder;

            _context.Source.Indent(1);
            sb.Append(_elementId);
            sb.AppendLine(".focus();");
        }

        public void DisableOnUpdate()
        {
            var sb = _context.CodeBuilder;
            _context.Source.Indent(1);
            sb.Append(_elementId);
            sb.AppendLine(".disabled = true;");
        }

        /// <summary>
        /// Only primary-key fields report that their element needs disabling on update.
        /// </summary>
        public bool NeedDisableOnUpdate() => _context.Table.IsFieldInPrimaryKey(_field.FieldNbr);
    }
}
