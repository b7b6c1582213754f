/*
 * Generates the editor for a date field as two textboxes, one for the date and one for the hour,
 * writing their markup into the form and emitting script lines that load, save, focus and disable
 * them. Both element ids are obtained once in the constructor from the shared namer, so every
 * later method refers to the same names. Script lines go to the context's code builder, each
 * preceded by an indent of one or two levels set through the context's source. Save records the
 * field as saved in the context, and NeedSave checks that record to avoid writing the same field
 * twice.
 */
using System.Text;
using static Velvizo.ModelerEngine.Tables.TableInfo;

namespace Velvizo.ModelerEngine.Designers.DataEntry
{
    internal sealed class DatetimeFieldController : IEntryStepController
    {
        private readonly DataEntryContext _context;
        private readonly FieldEntry _entry;
        private readonly string _elementId1;
        private readonly string _elementId2;
        private readonly FieldInfo _field;

        public DatetimeFieldController(DataEntryContext context, FieldEntry entry)
        {
            _context = context;
            _entry = entry;

            // Asks for the entry name plus _date under the textbox bucket with the FIELD prefix;
            // the namer returns the same id for the same request and appends a number if that name
            // is already taken.
            _elementId1 =
                context.Namer.GetIdentifier(
                    DataEntryEngine.TEXTBOX, DataEntryEngine.FIELD,
                    entry.Name + "_date");
            
            _elementId2 =
                context.Namer.GetIdentifier(
                    DataEntryEngine.TEXTBOX, DataEntryEngine.FIELD,
                    entry.Name + "_hour");

            // Looked up by the entry's field number, so FieldNbr must be a valid key in the
            // table's fields.
            _field = context.Table.Fields[entry.FieldNbr];
        }

        public void Draw()
        {
            StringBuilder builder = _context.FormBuilder;
            DataEntryLayoutBuilder layout = _context.Layout;

            builder.Append("<div class='td'>");
            layout.UpperLeftTitle(_entry.Name, _elementId1);
            layout.PrintTextbox(_elementId1, "txtfield", "1ex");
            layout.PrintTextbox(_elementId2, "txtfield", "1ex");
            builder.Append("</div>");
        }

        public void Additions()
        {
        }

        public void OnLoad()
        {
        }

        /// <summary>
        /// Only primary key fields get their variable assigned from the two inputs here; for other
        /// fields nothing is emitted.
        /// </summary>
        public void BeforeSaveInsert()
        {
            if(_context.Table.IsFieldInPrimaryKey(_field.FieldNbr))
            {
                StringBuilder builder = _context.CodeBuilder;
                string name = _context.GetFieldVariableName(_field);
                
                _context.Source.Indent(1);
                builder.Append(name);
                builder.Append(" = <drDateTime id=\"");
                builder.Append(_elementId1);
                builder.Append("\"></drDateTime> <drDateTime id=\"");
                builder.Append(_elementId2);
                builder.AppendLine("\"></drDateTime>;");
            }
        }

        public void BeforeSaveUpdate()
        {
        }

        public void Focus()
        {
            StringBuilder builder = _context.CodeBuilder;
            
            _context.Source.Indent(1);
            builder.Append(_elementId1);
            builder.AppendLine(".focus();");
        }

        public void Load()
        {
            StringBuilder builder = _context.CodeBuilder;
            string cursor = _context.Namer.GetStandardCursor();

            // Both inputs are loaded from the same cursor column: the date box through
            // setDateTimeValue and the hour box through setHourValue.
            string value = cursor + "." + _field.Name;
            
            _context.Source.Indent(2);
            builder.Append(_elementId1);
            builder.Append(".setDateTimeValue(");
            builder.Append(value);
            builder.AppendLine(");");

            _context.Source.Indent(2);
            builder.Append(_elementId2);
            builder.Append(".setHourValue(");
            builder.Append(value);
            builder.AppendLine(");");
        }

        public bool NeedSave()
        {
            return !_context.IsFieldSaved(_field.FieldNbr);
        }

        public void Save()
        {
            StringBuilder builder = _context.CodeBuilder;
            string cursor = _context.Namer.GetStandardCursor();
            
            _context.Source.Indent(2);
            builder.Append(cursor);
            builder.Append(".");
            builder.Append(_field.Name);
            builder.Append(" = <drDateTime id=\"");
            builder.Append(_elementId1);
            builder.Append("\"></drDateTime> <drDateTime id=\"");
            builder.Append(_elementId2);
            builder.Append("\"></drDateTime>;");

            // Marks the field as written so NeedSave returns false for it afterwards.
            _context.RegisterSavedField(_field.FieldNbr);
        }

        public void DisableOnUpdate()
        {
            StringBuilder builder = _context.CodeBuilder;

            _context.Source.Indent(1);
            builder.Append(_elementId1);
            builder.AppendLine(".disable();");
            
            _context.Source.Indent(1);
            builder.Append(_elementId2);
            builder.AppendLine(".disable();");
        }

        /// <summary>
        /// True exactly for primary key fields, the same test that decides whether BeforeSaveInsert
        /// emits code.
        /// </summary>
        public bool NeedDisableOnUpdate()
        {
            return _context.Table.IsFieldInPrimaryKey(_field.FieldNbr);
        }
    }
}
